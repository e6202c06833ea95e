/*
 * Smoke tests on a fresh host: startup logs no exception and shows the node button, the clicked
 * Polyline closes into 4 nodes, and one-finger touches add nodes just as clicks do.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class StartTests : EngineTest
{
    [Fact]
    public void StartRunsThroughWithNoExceptionLogged()
    {
        Start();
        Run("frames 2");
        Assert.DoesNotContain(Debug.Messages, m => m.StartsWith("Exception"));
        Assert.Contains("TagNodeAdd", Host.ShownButtons().Select(b => b.Key));
    }

    [Fact]
    public void PolylineClosesWhenTheLastClickSnapsOntoTheFirstNode()
    {
        Start();
        var screen = Run(Polyline);
        // The last click snaps onto the first node, so it closes the path without adding a fifth
        // node.
        Assert.Equal(4, NodeLines(screen).Length);
        Assert.Contains("(-6,-6)-(-6,6)", screen);
    }

    [Fact]
    public void OneFingerTouchesDrawAPolylineAsClicksDo()
    {
        Start();
        Assert.Contains("(-6,-6)-(6,-6)", Run("press TagNodeAdd", "touch 540 300", "untouch", "touch 740 300", "untouch"));
    }
}
