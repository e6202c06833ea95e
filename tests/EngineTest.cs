using System;
using System.IO;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// <summary>Each test starts the editor as the runner does, in a data folder of its own.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N"));
    protected Host Host;
    protected readonly StringWriter Out = new StringWriter();

    /// <summary>Mono's file dialogs start in the folder they remember from the last run (kept in the
    /// tests' own home, see test.runsettings), which may be gone by now: each run starts afresh.</summary>
    static EngineTest()
    {
        var home = Environment.GetEnvironmentVariable("HOME") ?? "";
        if (home.EndsWith("outline-editor-test-home")) File.Delete(Path.Combine(home, ".mono", "mwf_config"));
    }

    protected EngineTest() => Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataDir);

    protected Host Start()
    {
        Debug.Messages.Clear();
        return Host = new Host(Out);
    }

    /// <summary>Runs runner commands, each of which must be possible.</summary>
    protected string Run(params string[] lines)
    {
        foreach (var l in lines) Assert.True(Host.Run(l), "command failed: " + l);
        return Host.Screen();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
