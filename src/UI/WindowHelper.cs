using System;
using System.Windows;

namespace EvroLin.UI;

public static class WindowHelper
{
    public static IntPtr RevitHandle => throw new NotImplementedException("issue 5");

    public static void SetOwner(Window window, IntPtr owner) => throw new NotImplementedException("issue 5");
}
