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
    public void ToolButtonPressedThroughItsButtonReachesTheSwitch()
    {
        Start();
        Assert.Contains("text TextCameraPositionY: Y:0\n", Run("screen"));
        var screen = Run("press TagCameraU");
        Assert.DoesNotContain("text TextCameraPositionY: Y:0\n", screen);
        Assert.Contains("text TextCameraPositionY: Y:", screen);
        Assert.Equal("", MainCs.ClickedTag);
    }

    [Fact]
    public void PolylineClosesWhenTheLastClickSnapsOntoTheFirstNode()
    {
        Start();
        var screen = Run(Polyline);
        Assert.Equal(4, NodeLines(screen).Length);
        Assert.Contains("(-6,-6)-(-6,6)", screen);
    }
}
