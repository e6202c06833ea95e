using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>File jobs through Mono's real file dialogs, answered with the runner's file command.</summary>
[Collection("engine")]
public class FileJobTests : EngineTest
{
    static readonly string[] Hole = { "press TagSquare", "down 600 360", "move 680 440", "up 680 440" };

    string FilePath(string name) => Path.Combine(Directory.CreateDirectory(DataDir).FullName, name);

    [Fact]
    public void SaveWritesTheSvgTiledByTheMemoWithItsDataBlock()
    {
        Start();
        var svg = FilePath("a.svg");
        Run(Square);
        Run("press TagDialogFile", "type inputFieldMemo -2-3", "file " + svg, "press TagSave");
        var text = File.ReadAllText(svg);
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
        Start();
        var screen = Run("press TagDialogFile", "file " + svg, "press TagLoad");
        Assert.Contains("(-6,6)-(6,6) (6,6)-(6,-6)", screen);
    }

    [Fact]
    public void LoadOfAForeignSvgShowsTheHintAndCancelKeepsTheBoard()
    {
        Start();
        var svg = FilePath("other.svg");
        File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M0,0 L1,1\"/></svg>");
        Run(Square);
        Assert.Contains("text TextA: 当アプリケーションで保存したsvgファイルを選択してください。", Run("press TagDialogFile", "file " + svg, "press TagLoad"));
        Assert.Contains("(-6,6)-(6,6)", Run("press TagDialogFile", "file cancel", "press TagLoad"));
    }

    [Fact]
    public void StlExportWritesThePlateWithItsHoleAndKeepsTheLastEdit()
    {
        Start();
        var stl = FilePath("c.stl");
        Run(Square);
        Run(Hole);
        var screen = Run("press TagSelectRect", "down 500 250", "move 800 550", "up 800 550", "file " + stl, "keys LeftShift+LeftControl+S");
        var text = File.ReadAllText(stl);
        Assert.StartsWith("solid", text);
        Assert.Equal(32, text.Split(new[] { "endfacet" }, StringSplitOptions.None).Length - 1);
        Assert.Contains("vertex -2 -2 1\r\n", text);
        Assert.Contains("vertex 6 6 -1\r\n", text);
        Assert.Contains("(-6,6)-(6,6)", screen);
        Assert.Contains("(-2,2)-(2,2)", screen);
    }

    [Fact]
    public void PictureFromTheDialogIsShown()
    {
        Start();
        var png = FilePath("p.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAAAtJREFUCJljYMAFAAAaAAGkN3n2AAAAAElFTkSuQmCC"));
        Assert.Contains("sprite bgsprite 3x2 scale", Run("press TagDialogSprite", "file " + png, "press TagSpriteLoad"));
    }
}
