using System;
using System.Windows;

namespace EvroLin.UI;

public class InputDialog : Window
{
    public static string Ask(string title, string prompt, string defaultValue, bool multiline)
        => throw new NotImplementedException("issue 5");
}
