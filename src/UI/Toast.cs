using System;

namespace EvroLin.UI;

public static class Toast
{
    public static void Show(string text, int milliseconds) => throw new NotImplementedException("issue 5");
}
