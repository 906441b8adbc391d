using System;
using System.Windows;
using Autodesk.Revit.UI;

namespace EvroLin.UI;

public class AboutWindow : Window
{
    public static void ShowDialog(UIApplication uiapp) => throw new NotImplementedException("issue 6");
}
