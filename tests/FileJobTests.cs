/*
 * Drives file jobs end to end: each test draws with runner commands, answers Mono's real open and
 * save dialogs with the runner's file command, and then checks what lands on disk or on the
 * screen. Files go under the per-test DataDir, which FilePath creates on first use and the base
 * class deletes on disposal. A second Start replaces the host, so anything loaded after it starts
 * from an empty board.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>File jobs through Mono's real file dialogs, answered with the runner's file command.</summary>
[Collection("engine")]
public class FileJobTests : EngineTest
{
    /// <summary>
    /// A 4 mm square from (-2,-2) to (2,2) inside Square, as the later screen checks show, so the
    /// two together make a plate with a hole.
    /// </summary>
    static readonly string[] Hole = { "press TagSquare", "down 600 360", "move 680 440", "up 680 440" };

    /// <summary>
    /// CreateDirectory returns the existing folder when it is already there, so calling this more
    /// than once in a test is fine.
    /// </summary>
    string FilePath(string name) => Path.Combine(Directory.CreateDirectory(DataDir).FullName, name);

    [Fact]
    public void SaveWritesTheSvgTiledByTheMemoWithItsDataBlock()
    {
        Start();
        var svg = FilePath("a.svg");
        Run(Square);
        // The file command is given before the button that opens the dialog, so it becomes that
        // dialog's answer; the memo "-2-3" asks for the tiled copies counted below.
        Run("press TagDialogFile", "type inputFieldMemo -2-3", "file " + svg, "press TagSave");
        var text = File.ReadAllText(svg);
        // Splitting on "<path" gives one more piece than there are path elements; six is two times
        // three copies of the square.
        Assert.Equal(6, text.Split(new[] { "<path" }, StringSplitOptions.None).Length - 1);
        Assert.Contains("M12.000,24.000\r\n", text);
        Assert.Contains("<!--svgc\r\nPC@1|", text);
    }

    [Fact]
    public void LoadGivesTheSavedDrawingBack()
    {
        Start();
        var svg = FilePath("b.svg");
        Run(Square);
        Run("press TagDialogFile", "file " + svg, "press TagSave");
        // A fresh host, so the segments checked next can only come from the loaded file.
        Start();
        var screen = Run("press TagDialogFile", "file " + svg, "press TagLoad");
        Assert.Contains("(-6,6)-(6,6) (6,6)-(6,-6)", screen);
    }

    [Fact]
    public void LoadOfAForeignSvgShowsTheHintAndCancelKeepsTheBoard()
    {
        Start();
        var svg = FilePath("other.svg");
        // A valid SVG with no data block, which the editor does not take as one of its own files.
        File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M0,0 L1,1\"/></svg>");
        Run(Square);
        Assert.Contains("text TextA: 当アプリケーションで保存したsvgファイルを選択してください。", Run("press TagDialogFile", "file " + svg, "press TagLoad"));
        // The cancelled dialog must leave the square that was already on the board.
        Assert.Contains("(-6,6)-(6,6)", Run("press TagDialogFile", "file cancel", "press TagLoad"));
    }

    [Fact]
    public void StlExportWritesThePlateWithItsHoleAndKeepsTheLastEdit()
    {
        Start();
        var stl = FilePath("c.stl");
        Run(Square);
        Run(Hole);
        // The rectangle selects both squares, and Shift+Ctrl+S exports the selection to the file
        // answered beforehand.
        var screen = Run("press TagSelectRect", "down 500 250", "move 800 550", "up 800 550", "file " + stl, "keys LeftShift+LeftControl+S");
        var text = File.ReadAllText(stl);
        Assert.StartsWith("solid", text);
        // A plate with a square hole has 8 outer and 8 inner side facets plus 8 on each face, 32
        // in all; the z values -1 and 1 checked next are its two faces.
        Assert.Equal(32, text.Split(new[] { "endfacet" }, StringSplitOptions.None).Length - 1);
        Assert.Contains("vertex -2 -2 1\r\n", text);
        Assert.Contains("vertex 6 6 -1\r\n", text);
        Assert.Contains("(-6,6)-(6,6)", screen);
        Assert.Contains("(-2,2)-(2,2)", screen);
        // A three-point hole is cut too: 14 side, 7 front and 7 back facets.
        Start();
        Run(Square);
        // Three clicks and a fourth that snaps back onto the first close a triangle inside the
        // square.
        Run("press TagNodeAdd", "click 600 360", "click 690 360", "click 640 440", "click 602 358");
        stl = FilePath("t.stl");
        Run("press TagSelectRect", "down 500 250", "move 800 550", "up 800 550", "file " + stl, "keys LeftShift+LeftControl+S");
        Assert.Equal(28, File.ReadAllText(stl).Split(new[] { "endfacet" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void UnderACommaLocaleTheFilesKeepTheirPoints()
    {
        var culture = CultureInfo.CurrentCulture;
        // German formats decimals with a comma, so the checks below fail if numbers are written
        // with the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Start();
            // Snapping is off so the clicked points keep fractional millimetres.
            Run("press TagSnapOnOff", "press TagNodeAdd", "click 600 360", "click 695 362", "click 640 445", "press TagClosePath");
            // Quick save, a new board and quick load, and the node must come back with a point as
            // its decimal separator.
            Assert.Contains("node n_0_1 (3.175,-2.2)", Run("keys LeftControl+S", "press TagDialogFile", "press TagNew", "keys LeftControl+L"));
            var svg = FilePath("d.svg");
            var stl = FilePath("d.stl");
            Run("press TagSelectAll", "file " + stl, "keys LeftShift+LeftControl+S", "press TagDialogFile", "file " + svg, "press TagSave");
            Assert.Contains("L5.475,4.800\r\n", File.ReadAllText(svg));
            Assert.Contains("vertex 2.7375 -2.35 -1\r\n", File.ReadAllText(stl));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void PictureFromTheDialogIsShown()
    {
        Start();
        var png = FilePath("p.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAAAtJREFUCJljYMAFAAAaAAGkN3n2AAAAAElFTkSuQmCC"));
        // The file is answered before the dialog opens, and the screen must then list the picture
        // as the background sprite.
        Assert.Contains("sprite bgsprite 3x2 scale", Run("press TagDialogSprite", "file " + png, "press TagSpriteLoad"));
    }
}
