/*
 * Ribbon operations behind an interface: create a tab, add a panel, list panels.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace EvroLin.Ribbon;

public interface IRibbonHost
{
    void CreateTab(string tabName);
    RibbonPanel CreatePanel(string tabName, string panelName);
    IList<RibbonPanel> GetPanels(string tabName);
}
