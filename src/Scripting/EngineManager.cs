using System;

namespace EvroLin.Scripting;

/// <summary>The Python engines scripts run on.</summary>
public static class EngineManager
{
    public static EngineProxy Get(string id)
    {
        throw new NotImplementedException("issue 4");
    }

    public static string EngineDisplayName(string id)
    {
        throw new NotImplementedException("issue 4");
    }
}
