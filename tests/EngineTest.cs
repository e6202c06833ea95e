using System;
using System.IO;
using System.Linq;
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

    /// <summary>A 12 mm square from (-6,-6) to (6,6): dragged with TagSquare, or clicked as a
    /// polyline whose last click snaps onto the first node.</summary>
    protected static readonly string[] Square = { "press TagSquare", "down 540 300", "move 740 500", "up 740 500" };
    protected static readonly string[] Polyline = { "press TagNodeAdd", "click 540 300", "click 740 300", "click 740 500", "click 540 500", "click 543 296" };

    protected static string[] NodeLines(string screen) => screen.Split('\n').Where(l => l.StartsWith("node ")).ToArray();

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

    public virtual void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
