using System;
using System.Windows;

namespace EvroLin.UI;

public class ExtensionManagerWindow : Window
{
    public ExtensionManagerWindow(int page) => throw new NotImplementedException("issue 6");

    public bool ReloadRequested { get; private set; }
}
