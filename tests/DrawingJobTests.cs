/*
 * Drives the editor end to end with scripted input and checks the text of what the screen shows
 * afterwards. Each test starts the engine and plays commands given in screen pixels: "press" a
 * tagged button, "click x y", a "down", "move" and "up" drag, and "keys" chords. The assertions
 * then read node lines (an id, a world position in mm and an optional "selected"), the segment
 * list of the drawn line, and status texts such as TextA's node and path counts. RunAfter runs a
 * setup first and returns only the output of the commands that follow it.
 */
using System.Linq;
using Xunit;

/// <summary>
/// xUnit never runs two tests of one collection at the same time. The static input state and the
/// engine state that each test drives are therefore never shared with another running test.
/// </summary>
[Collection("engine")]
public class DrawingJobTests : EngineTest
{
    // World (x,y) mm to screen: 1 mm is about 17.3 px, (0,0) at (640,400); the grid snaps.
    static readonly string[] UnselectedSquare = Square.Concat(new[] { "press TagSelectRect", "click 900 100" }).ToArray();
    /// <summary>
    /// Two open two-node paths, (-6,-6)-(6,-6) as nodes n_0_0 and n_0_1 and (-6,6)-(6,6) as n_1_0
    /// and n_1_1. The setup then switches to the rectangle-select tool, so later clicks select
    /// rather than add nodes.
    /// </summary>
    static readonly string[] TwoOpenPaths = { "press TagNodeAdd", "click 540 300", "click 740 300", "press TagOpenPath",
        "press TagNodeAdd", "click 540 500", "click 740 500", "press TagOpenPath", "press TagSelectRect" };

    string RunAfter(string[] setup, params string[] cmds) { Start(); Run(setup); return Run(cmds); }
    static string[] Nodes(string screen) => NodeLines(screen);
    static string Lines(string screen) => screen.Split('\n').First(l => l.StartsWith("line Line "));

    [Fact]
    public void J2FreehandStrokeMergesCollinearNodes()
    {
        // The pixels map to (-6,-6), (-3.5,-5.8), (-1.2,-5.8) and (0,-3.5), which snap to (-6,-6),
        // (-3,-6), (-1,-6) and (0,-3). The node at x -3 lies on the same row as its neighbours and
        // is merged away, which leaves three nodes.
        var s = RunAfter(new[] { "press TagSegmentDraw" }, "down 540 300", "move 580 300", "move 620 300", "move 640 340", "up 640 340");
        Assert.Equal(new[] { "(-6,-6)", "(-1,-6)", "(0,-3)" }, Nodes(s).Select(n => n.Split(' ')[2]));
        Assert.Contains("TagClosePath", s);
    }

    [Fact]
    public void J3RectangleIsAClosedSelectedFourNodePath()
    {
        // A drag from (-6,-6) to (6,6) makes the square. The assertion checks three of its four
        // sides in path order.
        var s = RunAfter(new[] { "press TagSquare" }, "down 540 300", "move 740 500", "up 740 500");
        Assert.Equal(4, Nodes(s).Count(n => n.Contains("selected")));
        Assert.Contains("(6,6)-(6,-6) (6,-6)-(-6,-6) (-6,-6)-(-6,6)", s);
    }

    [Fact]
    public void J4OpenEndsAPolylineAndCloseClosesIt()
    {
        var s = RunAfter(new[] { "press TagNodeAdd", "click 540 300", "click 740 300", "click 740 500" }, "press TagOpenPath");
        Assert.Contains("text TextA:  node 3 path 1\n", s);
        Assert.DoesNotContain("TagClosePath", s);
        s = Run("press TagNodeAdd", "click 540 200", "click 740 200", "click 740 100", "press TagClosePath");
        // 540 200, 740 200 and 740 100 snap to (-6,-12), (6,-12) and (6,-17). The closing segment
        // therefore runs from the last node back to the first.
        Assert.Contains("(6,-17)-(-6,-12)", s);
    }

    [Fact]
    public void J5DraggingAnEndOntoAnotherEndJoinsThePaths()
    {
        // 741 302 is about (5.8,-5.7), which snaps onto (6,-6), the free end of the first path.
        // The two paths become one three-node path, whose new segment runs to the second path's
        // other end at (-6,6).
        var s = RunAfter(TwoOpenPaths, "down 740 500", "move 740 400", "move 741 302", "up 741 302");
        Assert.Contains("text TextA:  node 3 path 1", s);
        Assert.Contains("(-6,-6)-(6,-6) (6,-6)-(-6,6)", s);
    }

    [Fact]
    public void J6ConnectTwoEndsAddsASegment()
    {
        // Selects the two right-hand ends, (6,-6) and (6,6). TagNNS then joins them with a new
        // vertical segment, which leaves a single path.
        var s = RunAfter(TwoOpenPaths, "click 740 300", "click 740 500", "press TagNNS");
        Assert.Contains("path 1", s);
        Assert.Contains("(6,-6)-(6,6)", s);
    }

    [Fact]
    public void J7RectangleSelectsNodesInsideThenSegmentsCrossedAndEscClears()
    {
        // This rectangle spans about x -8.1..8.1 and y -8.7..-2.9 in world mm. It holds only the
        // top corners, so two nodes are selected.
        var s = RunAfter(UnselectedSquare, "down 500 250", "move 780 350", "up 780 350");
        Assert.Equal(2, Nodes(s).Count(n => n.Contains("selected")));
        Assert.DoesNotContain("selected", Run("keys Escape"));
        // This narrower box, x -2.3..2.3, contains no node but crosses the top side. The ends of
        // that side, n_0_2 and n_0_3, are selected.
        s = Run("down 600 250", "move 680 350", "up 680 350");
        Assert.Contains("node n_0_2 (6,-6) selected", s);
        Assert.Contains("node n_0_3 (-6,-6) selected", s);
        Assert.Contains("node n_0_3 (-6,-6) selected", Run("keys Escape", "click 540 300"));
    }

    [Fact]
    public void J8PathSelectClickSelectsTheWholePathAndAgainDeselects()
    {
        var s = RunAfter(TwoOpenPaths, "press TagSelectPath", "click 540 300");
        Assert.Equal(new[] { "n_0_0", "n_0_1" }, Nodes(s).Where(n => n.Contains("selected")).Select(n => n.Split(' ')[1]));
        Assert.DoesNotContain("selected", Run("click 540 300"));
    }

    [Fact]
    public void J10CtrlAWidensStepByStepShiftArrowGrowsEscCancels()
    {
        // The first Ctrl+A selects the two nodes of the clicked path. The second Ctrl+A selects
        // all four nodes, across both paths.
        var s = RunAfter(TwoOpenPaths, "click 540 300", "keys LeftControl+A");
        Assert.Equal(2, Nodes(s).Count(n => n.Contains("selected")));
        Assert.Equal(4, Nodes(Run("keys LeftControl+A")).Count(n => n.Contains("selected")));
        Assert.DoesNotContain("selected", Run("keys Escape"));
        // The click selects n_1_0 at (-6,6), and Shift+Right adds its neighbour n_1_1. With two
        // adjacent nodes selected, the output lists TagSdel and not TagNNN.
        s = Run("click 540 500", "keys LeftShift+RightArrow");
        Assert.Contains("node n_1_1 (6,6) selected", s);
        Assert.Contains("selected node 2 path 2\n", s);
        Assert.Contains(" TagSdel ", s);
        Assert.DoesNotContain("TagNNN", s);
        Assert.Equal(4, Nodes(Run("press TagSelectAll")).Count(n => n.Contains("selected")));
    }

    [Fact]
    public void J11MoveByDragArrowsButtonsAndSteps()
    {
        Start();
        Run(Square);
        // A 35 px drag is about 2.02 mm, which snaps to 2. The node goes from x -6 to -4.
        Assert.Contains("node n_0_3 (-4,-6)", Run("down 540 300", "move 560 300", "move 575 300", "up 575 300"));
        // At the default rate of 1 mm, TagMoveR moves the node one step right and the Up arrow
        // moves it one step up in y.
        Assert.Contains("node n_0_3 (-3,-5)", Run("press TagMoveR", "keys UpArrow"));
        // TagMoveRate1U raises the rate to 2 mm, so TagMoveU moves y from -5 to -3.
        var s = Run("press TagMoveRate1U", "press TagMoveU");
        Assert.Contains("text TextMoveRate: 2.000 mm", s);
        Assert.Contains("node n_0_3 (-3,-3)", s);
        Assert.Contains("text TextMoveRate: 1.000 mm", Run("keys LeftControl+DownArrow"));
        // Ctrl+Up brings the rate back to 2 mm and TagMoveRate3D lowers it by 0.025 to 1.975. The
        // Left arrow then moves x from -3 to -4.975.
        s = Run("keys LeftControl+UpArrow", "press TagMoveRate3D", "keys LeftArrow");
        Assert.Contains("text TextMoveRate: 1.975 mm", s);
        Assert.Contains("node n_0_3 (-4.975,-3)", s);
    }

    [Fact]
    public void J12DraggingABezierHandleReshapesTheCurve()
    {
        Start();
        Run("press TagNodeAdd", "click 540 300", "click 740 300", "press TagOpenPath", "press TagSelectRect",
            "down 500 250", "move 780 350", "up 780 350", "press TagBezierCommit", "click 900 100");
        Assert.Contains("node n_1_0 (-3.172,-3.172)", Run("click 540 296"));
        var s = Run("down 585 345", "move 600 380", "up 600 380");
        Assert.Contains("(-6,-6)-(-2.3,-1.15)", s);
        Assert.Contains("(-2.962,-4.352)", s);
    }

    [Fact]
    public void J13DeletingNodesDropsPathsLeftWithOneNode()
    {
        // Removing n_0_0 leaves its path with one node, so that path is dropped as well. Only the
        // second path's two nodes remain.
        var s = RunAfter(TwoOpenPaths, "click 540 300", "press TagRemoveNodes");
        Assert.Contains("text TextA:  node 2 path 1", s);
        Assert.Contains("text TextA:  node 0 path 0", Run("click 540 500", "keys Delete"));
        // Deleting the first node of an open path takes the rounded corner off the new first node,
        // so closing the path again gives a sharp corner there.
        s = RunAfter(new[] { "press TagNodeAdd", "click 540 300", "click 740 300", "click 740 500", "click 540 500", "press TagOpenPath",
            "press TagSelectAll", "press TagDialogArc", "press TagArc1U", "press TagArcCommit", "press TagSelectRect", "click 300 700" },
            "click 540 300", "keys Delete", "press TagSelectAll", "press TagClosePath");
        Assert.Contains("(6,4)-(6,-6) (6,-6)-(-6,6)", s);
    }

    [Fact]
    public void J14DeletingASegmentSplitsAnOpenPathAndOpensAClosedOne()
    {
        // The nodes sit at x -6, 0, 6 and 12 (840 px is about 11.6 mm). Deleting the middle
        // segment leaves two two-node paths, 4 nodes in 2 paths.
        var s = RunAfter(new[] { "press TagNodeAdd", "click 540 300", "click 640 300", "click 740 300", "click 840 300", "press TagOpenPath", "press TagSelectRect" },
            "click 640 300", "click 740 300", "press TagSdel");
        Assert.Contains("text TextA:  node 4 path 2", s);
        Assert.Contains("(-6,-6)-(0,-6) (6,-6)-(12,-6)", s);
        // Deleting the top side of the closed square keeps all four nodes. It leaves an open path
        // of the other three sides, starting at (-6,-6).
        s = RunAfter(UnselectedSquare, "click 540 300", "click 740 300", "keys Delete");
        Assert.Contains("(-6,-6)-(-6,6) (-6,6)-(6,6) (6,6)-(6,-6) colours", s);
    }

    [Fact]
    public void J15SplitAtANodeOpensTheSquareThere()
    {
        // Splitting at (6,-6) gives that corner two nodes, so the count goes from four to five.
        // The open path starts and ends there.
        var s = RunAfter(UnselectedSquare, "click 740 300", "press TagNNN");
        Assert.Equal(5, Nodes(s).Length);
        Assert.Contains("(6,-6)-(-6,-6) (-6,-6)-(-6,6) (-6,6)-(6,6) (6,6)-(6,-6) colours", s);
    }

    [Fact]
    public void J16MidpointNodeIsInsertedAndSelected()
    {
        // With both top corners selected, TagS2n adds a node at the midpoint of (6,-6) and
        // (-6,-6), which is (0,-6). The new node is selected.
        var s = RunAfter(UnselectedSquare, "click 540 300", "click 740 300", "press TagS2n");
        Assert.Contains("(6,-6)-(0,-6) (0,-6)-(-6,-6)", s);
        Assert.Contains("(0,-6) selected", s);
    }

    [Fact]
    public void J17NodeIsInsertedWhereTwoSelectedSegmentsCross()
    {
        Start();
        // The two paths are the diagonals (-6,-6)-(6,6) and (-6,6)-(6,-6), which cross at (0,0).
        Run("press TagNodeAdd", "click 540 300", "click 740 500", "press TagOpenPath", "press TagNodeAdd", "click 540 500", "click 740 300",
            "press TagOpenPath", "press TagSelectRect", "down 500 250", "move 780 550", "up 780 550");
        var s = Run("press TagAddIntersectionNode");
        Assert.Contains("(-6,-6)-(0,0) (0,0)-(6,6)", s);
        Assert.Contains("(0,0) selected", s);
    }
}
