/*
 * Holds an identifier, directory, description and two delegates for one engine, plus four flags
 * describing how a script run was triggered.
 */
using System;
using System.Collections.Generic;

namespace EvroLin.Scripting;

public sealed class EngineProxy
{
    public string Id;
    public string Directory;
    public string Description;
    public Func<IDictionary<string, object>, int> Run;
    public Action Reset;
}

public sealed class ScriptRunOptions
{
    public bool ShiftClick;
    public bool CtrlClick;
    public bool IsConfigScript;
    public bool IsStartupScript;
}
