/*
 * Drives the shape dialogs on Square with runner commands and reads the board back from the screen
 * text, where each segment prints as a pair of millimetre points. BottomSegment picks the middle
 * of the bottom edge and Corner the corner at (6,-6), each with a small selection rectangle. Tests
 * of remembered settings call Restart, which saves PlayerPrefs and starts a new host, and then
 * draw and select again because the board does not carry over.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Shape jobs J18-J32, on a 12 mm square drawn from (-6,-6) to (6,6).</summary>
[Collection("engine")]
public class ShapeJobTests : EngineTest
{
    /// <summary>
    /// Centred on screen (640,300), halfway between Square's x of 540 and 740 at its y=-6 edge, so
    /// only the bottom segment is hit at (0,-6).
    /// </summary>
    static readonly string[] BottomSegment = { "press TagSelectRect", "down 630 290", "move 650 310", "up 650 310" };
    /// <summary>
    /// Centred on screen (740,300), the corner (6,-6).
    /// </summary>
    static readonly string[] Corner = { "press TagSelectRect", "down 730 290", "move 750 310", "up 750 310" };

    /// <summary>
    /// Flattens several command lists into one Run call.
    /// </summary>
    string Draw(params string[][] parts) => Run(parts.SelectMany(p => p).ToArray());
    static int Nodes(string screen) => NodeLines(screen).Length;

    /// <summary>The runner saves PlayerPrefs at exit; the next start reads them.</summary>
    void Restart() { PlayerPrefs.Save(); Start(); }

    [Fact]
    public void J18EraseCutsAGapAndRemembersItsLength()
    {
        Start();
        Draw(Square, BottomSegment);
        // One TagErase1U press sets a 1 mm gap, cut around the selected spot from x -0.5 to 0.5 on
        // the bottom edge.
        var screen = Run("press TagErase", "press TagErase1U", "press TagEraseCommit");
        Assert.Contains("(-0.5,-6)-(-6,-6)", screen);
        Assert.Contains("(6,-6)-(0.5,-6)", screen);
        Restart();
        Draw(Square, BottomSegment);
        // After the restart the dialog opens with the remembered 1.0 mm.
        Assert.Contains("text TextErase: 1.0\n", Run("press TagErase"));
        Assert.Equal(4, Nodes(Run("press TagEraseCancel")));
    }

    [Fact]
    public void J19DentCutsANotchOnTheToggledSideAndRemembersItsSize()
    {
        Start();
        Draw(Square, BottomSegment);
        // Two TagDentLength1U presses give a 2 mm length and one TagDentDepth1U gives a 1 mm
        // depth; the preview notch points inward to y=-5.
        var screen = Run("press TagSdent", "press TagDentLength1U", "press TagDentLength1U", "press TagDentDepth1U");
        Assert.Contains("(1,-6)-(1,-5)", screen);
        screen = Run("toggle ToggleDent off", "press TagDentCommit");
        // With the toggle off the notch goes outward instead, to y=-7 between x -1 and 1.
        Assert.Contains("(1,-6)-(1,-7) (1,-7)-(-1,-7) (-1,-7)-(-1,-6)", screen);
        Restart();
        Draw(Square, BottomSegment);
        Assert.Contains("text TextDentLength: 2.000\n", Run("press TagSdent"));
        Assert.Equal(4, Nodes(Run("press TagDentCancel")));
    }

    [Fact]
    public void J20RoundCornerUpToTheShownMaximumAndRememberedRadius()
    {
        Start();
        Draw(Square, Corner);
        // The shown maximum, 12.00, equals the square's side.
        Assert.Contains("text TextArcMax:  (MAX : 12.00)", Run("press TagDialogArc"));
        // With a 2 mm radius the right edge now stops at (6,-4), 2 mm short of the corner.
        Assert.Contains("(6,6)-(6,-4)", Run("press TagArc1U", "press TagArcCommit"));
        Restart();
        Draw(Square, Corner);
        Assert.Contains("text TextArc: 2.00\n", Run("press TagDialogArc"));
        // The two selected nodes sit where a 2 mm arc would meet the edges, at (6,-4) and (4,-6).
        var screen = Run("press TagAddArcNode");
        Assert.Contains("(6,-4) selected", screen);
        Assert.Contains("(4,-6) selected", screen);
    }

    [Fact]
    public void J21BezierCommitCurvesTheSelectedSegment()
    {
        Start();
        Draw(Square, BottomSegment);
        var screen = Run("press TagBezierCommit");
        // The bottom segment gets control points 3 mm below its ends, at y=-9.
        Assert.Contains("(6,-6)-(6,-9) (-6,-6)-(-6,-9)", screen);
        Assert.Contains("(-0.691,-8.237)", screen);
    }

    [Fact]
    public void J22MirroredBezierIsOfferedOnceUnlocked()
    {
        Start();
        // A four-stroke zigzag between screen y 300 and 400, drawn as one segment run.
        var zigzag = new[] { "press TagSegmentDraw", "down 537 300", "move 606 400", "move 675 300", "move 744 400", "move 813 300", "up 813 300" };
        var select = new[] { "press TagSelectRect", "down 560 250", "move 790 450", "up 790 450" };
        // While locked, the mirrored Bézier button is not offered for this selection.
        Assert.DoesNotContain("TagBezier2Commit", Draw(zigzag, select));
        Run("keys LeftShift+LeftControl+U");
        Draw(select);
        var screen = Run("press TagBezier2Commit");
        Assert.Contains("(-2,0)-(-3.803,0)", screen);
        Assert.Contains("(6,0)-(7.803,0)", screen);
    }

    [Fact]
    public void J23ArcBezierCorrectGivesAQuarterCircle()
    {
        Start();
        Draw(Square, BottomSegment);
        var screen = Run("press TagBezierCommit", "press TagArcBezierCorrect");
        // A quarter circle through (6,-6) and (-6,-6) has its centre at the origin and radius 6√2
        // = 8.485, so its lowest point is (0,-8.485).
        Assert.Contains("(0,-8.485)", screen);
        // For a 90° arc the handle length is 4/3·tan(22.5°)·8.485 ≈ 4.686; along the tangent at
        // (6,-6), direction (-1,-1)/√2, that is 3.314 on each axis, giving (2.686,-9.314).
        Assert.Contains("(6,-6)-(2.686,-9.314)", screen);
    }

    [Fact]
    public void J24BezierToNodesSamplesTheCurve()
    {
        Start();
        Draw(Square, BottomSegment);
        var screen = Run("press TagBezierCommit", "press TagB2N");
        // Sampling adds 12 nodes to the square's 4.
        Assert.Equal(16, Nodes(screen));
        Assert.Contains("node n_0_3 (5.798,-6.639) selected", screen);
    }

    [Fact]
    public void J25StraightenRemovesCurvesAndArcs()
    {
        Start();
        Draw(Square, BottomSegment);
        Assert.Contains("(6,-6)-(-6,-6) (-6,-6)-(-6,6)", Run("press TagBezierCommit", "press TagStraightCommit"));
        Draw(Corner);
        var screen = Run("press TagDialogArc", "press TagArcCommit", "press TagStraightCommit");
        Assert.Contains("(6,6)-(6,-6) (6,-6)-(-6,-6)", screen);
    }

    [Fact]
    public void J26FitCurvesReplacesAFreehandRun()
    {
        Start();
        // The freehand run starts at the right end of a half circle of 150 px radius around screen
        // (640,300) and moves along it in 9° steps.
        Run("press TagSegmentDraw", "down 790 300");
        for (int i = 1; i <= 20; i++)
            Run($"move {640 + 150 * Mathf.Cos(Mathf.PI * i / 20):0} {300 + 150 * Mathf.Sin(Mathf.PI * i / 20):0}");
        // The 20 moves are kept as 14 nodes, and fitting curves then leaves 7.
        Assert.Equal(14, Nodes(Run("up 490 300", "press TagSelectRect", "down 400 250", "move 900 500", "up 900 500")));
        var screen = Run("press TagFhb");
        Assert.Equal(7, Nodes(screen));
        Assert.Contains("(0.471,2.98)-(-0.471,2.98)", screen);
    }

    [Fact]
    public void J27ArrayCopyTilesAroundTheSelectionWithTheGap()
    {
        Start();
        Draw(Square);
        // The copy to the right starts 2.025 mm past the square's right edge at 6 and is 12 mm
        // wide, so the rate presses set a 2.025 mm gap.
        var screen = Run("press TagCopyPaste", "press TagCopyPasteRate1U", "press TagCopyPasteRate3U", "press TagCopyPasteRight");
        Assert.Contains("(8.025,6)-(20.025,6)", screen);
        // Once right is chosen, left is no longer offered, and the same holds for down after up.
        Assert.DoesNotContain("TagCopyPasteLeft", screen);
        screen = Run("press TagCopyPasteUp", "press TagCopyPasteLeft");
        Assert.DoesNotContain("TagCopyPasteDown", screen);
        // Sixteen nodes are four squares of four nodes each.
        Assert.Equal(16, Nodes(Run("press TagCopyPasteCommit")));
        // Cancel discards the added down copy and leaves the 16 nodes.
        Assert.Equal(16, Nodes(Run("press TagCopyPaste", "press TagCopyPasteDown", "press TagCopyPasteCancel")));
    }

    [Fact]
    public void J28ClipboardPastesAtTheMouse()
    {
        Start();
        Draw(Square);
        // Before anything is copied there is nothing to paste, and the selection stays.
        Assert.Contains("node n_0_0 (-6,6) selected", Run("keys LeftControl+V"));
        Assert.DoesNotContain(Debug.Messages, m => m.StartsWith("Exception"));
        Run("keys LeftControl+C");
        // Ctrl+C writes the selection to copyData.txt in DataDir, with one entry per node, such as
        // the corner (6,-6).
        Assert.Contains("N_0_2@6,-6|", File.ReadAllText(Path.Combine(DataDir, "copyData.txt")));
        var screen = Run("move 900 600", "keys LeftControl+V");
        // The pasted copy is a second path, numbered 1, placed at the mouse position from the move
        // before.
        Assert.Contains("node n_1_0 (15.011,11.547) selected", screen);
        Assert.Contains("text TextA: paste", screen);
    }

    [Fact]
    public void J29RotateMirrorAndLevelAboutTheBoxCentre()
    {
        Start();
        Draw(Square);
        var screen = Run("press TagDialogRotate", "press TagRotateRate1U", "press TagRotateLeft");
        // One press gives an 11.0° step, which the second half of this test finds again after
        // Restart.
        Assert.Contains("text TextRotateRate: ∠ 11.0°", screen);
        Assert.Contains("(-7.035,4.745)", screen);
        // Cancel undoes the previewed rotation.
        Assert.Contains("node n_0_0 (-6,6) selected", Run("press TagRotateCancel"));
        screen = Run("press TagDialogRotate", "press TagRotateL90", "press TagRotateTurnLR", "press TagRotateCommit");
        Assert.Contains("node n_0_0 (-6,-6) selected", screen);
        Assert.Contains("node n_0_1 (-6,6) selected", screen);
        Restart();
        // The segment's ends snap to (-6,-6) and (6,0), a rise of 6 over 12, so the level dialog
        // shows atan(0.5) = 26.565°.
        Run("press TagSegmentDraw", "down 537 300", "move 640 350", "move 744 400", "up 744 400");
        Run("press TagSelectRect", "down 500 250", "move 800 450", "up 800 450");
        screen = Run("press TagDialogRotate");
        Assert.Contains("text TextRotateRate: ∠ 11.0°", screen);
        Assert.Contains("text TextHorizontalRotate:  ― 26.565°", screen);
        // Levelling turns it about the box centre (0,-3); half its length is √(144+36)/2 = 6.708,
        // so it ends at (±6.708,-3).
        Assert.Contains("(-6.708,-3)-(6.708,-3)", Run("press TagHorizontal", "press TagRotateCommit"));
    }

    [Fact]
    public void J30ResizeBySliderFieldAndSeparateHeight()
    {
        Start();
        Draw(Square, Corner);
        // After rounding the corner, the rectangle drag selects the whole drawing for the resize
        // dialog.
        Run("press TagDialogArc", "press TagArc1U", "press TagArcCommit", "down 500 250", "move 800 550", "up 800 550");
        Run("press TagDialogResize");
        var screen = Run("slider sliderHorizontal 150");
        // The slider value is copied into the width field.
        Assert.Contains("input inputWidth: 150", screen);
        Assert.Contains("(9,9)-(9,-6)", screen);
        Assert.Contains("(3,3)-(3,-2)", Run("type inputWidth 50"));
        screen = Run("toggle toggleResize on", "slider sliderVertical 200");
        // With separate height on, the horizontal label names the width only.
        Assert.Contains("text textHorizontal: Width (%)", screen);
        Assert.Contains("(-3,12)-(3,12)", Run("press TagResizeCommit"));
        Run("press TagDialogResize", "slider sliderHorizontal 10");
        // Cancel drops the slider change and keeps the committed size.
        Assert.Contains("(-3,12)-(3,12)", Run("press TagResizeCancel"));
    }

    [Fact]
    public void J31PathColourForNewAndSelectedPathsIsRemembered()
    {
        Start();
        // TagColorChange1 sets the colour for new paths, and Restart must keep it.
        Run("press TagColorChange1");
        Restart();
        // Clicking an empty spot with the rectangle tool clears the selection before the colours
        // are read.
        var screen = Draw(Square, new[] { "press TagSelectRect", "click 300 700" });
        Assert.Contains("#0000FF #0000FF #0000FF #0000FF", screen);
        Run("press TagSelectPath", "click 740 500", "press TagColorDialog");
        screen = Run("press TagColorPalette1", "frames 2", "click 300 700");
        Assert.Contains("#FF0000 #FF0000 #FF0000 #FF0000", screen);
    }

    [Fact]
    public void J32UndoAndRedoStepThroughTheHistory()
    {
        Start();
        Draw(Square);
        // Each move is 1 mm, so right, right, up takes the top edge to (-4,7)-(8,7).
        Run("press TagMoveR", "press TagMoveR", "press TagMoveU");
        // Two undos leave only the first right move.
        Assert.Contains("(-5,6)-(7,6)", Run("press TagUndo", "press TagUndo"));
        Assert.Contains("(-4,6)-(8,6)", Run("press TagRedo"));
        Assert.Contains("(-6,6)-(6,6)", Run("keys LeftControl+Z", "keys LeftControl+Z"));
        Assert.Contains("(-5,6)-(7,6)", Run("keys LeftControl+Y"));
        // A new move after an undo drops the redo steps, so TagRedo changes nothing.
        Assert.Contains("(-5,5)-(7,5)", Run("press TagSelectAll", "press TagMoveD", "press TagRedo"));
        // Back on the blank first entry, a new drawing drops the redo steps.
        Run("press TagUndo", "press TagUndo", "press TagUndo");
        Draw(Square);
        Assert.Contains("text TextA:  node 0 path 0", Run("press TagUndo"));
    }
}
