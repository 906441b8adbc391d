using System;
using System.Collections;
using System.Windows;

namespace EvroLin.UI;

public class SelectFromListDialog : Window
{
    public static IList Ask(IEnumerable items, string title, bool multiselect, string buttonName)
        => throw new NotImplementedException("issue 5");
}
