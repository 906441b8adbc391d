using System;
using System.Collections.Generic;
using System.Windows;

namespace EvroLin.UI;

public class MessageDialog : Window
{
    public static readonly List<Window> ActiveCaWindows = new List<Window>();

    public static string Show(string title, string message, string details, bool isError, params string[] buttons)
        => throw new NotImplementedException("issue 5");
}
