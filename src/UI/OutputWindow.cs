using System;
using System.Collections.Generic;
using System.Windows;

namespace EvroLin.UI;

public class OutputWindow : Window
{
    public OutputWindow(string title, string scriptDir) => throw new NotImplementedException("issue 5");

    public void AppendLines(string[] lines, bool isError) => throw new NotImplementedException("issue 5");

    public void AppendMarkdown(string markdown) => throw new NotImplementedException("issue 5");

    public void AppendTable(List<string[]> rows, string[] headers, string title) => throw new NotImplementedException("issue 5");

    public void AppendImage(string path, double maxWidth) => throw new NotImplementedException("issue 5");

    public void SetTitleText(string title) => throw new NotImplementedException("issue 5");

    public void SetProgress(double value, double max) => throw new NotImplementedException("issue 5");

    public void SetStatus(string text) => throw new NotImplementedException("issue 5");

    public void ClearOutput() => throw new NotImplementedException("issue 5");

    public string GetPlainText() => throw new NotImplementedException("issue 5");
}
