/*
 * Covers view and display settings: camera moves, quick save and load, new drawing, grid, snap,
 * node display, the tracing picture and the unlock switch. Screen text is checked for camera
 * coordinates and offered buttons, while Named reads scene objects straight from Engine.Objects.
 * Where a setting must survive a restart, PlayerPrefs are saved and Start builds a new host that
 * reads them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ViewJobTests : EngineTest
{

    /// <summary>
    /// Keeps only the line entries, so screens from two runs are compared on the drawing alone.
    /// </summary>
    static string Lines(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("line Line")));

    /// <summary>
    /// First throws when no object has the name, which fails the test.
    /// </summary>
    static GameObject Named(string name) => Engine.Objects.First(o => o.name == name);

    [Fact]
    public void NewDrawingFromTheOfflineFileDialogClearsTheBoardAndResetsTheCamera()
    {
        Start();
        Run(Polyline);
        // TagCameraU moves the camera, so there is a change for TagNew to reset.
        Assert.Contains("buttons: TagNew TagLoad TagSave TagDialogClose", Run("press TagCameraU", "press TagDialogFile"));
        var screen = Run("press TagNew");
        Assert.DoesNotContain("\nnode ", screen);
        Assert.Contains("text TextCameraPositionY: Y:0\n", screen);
    }

    [Fact]
    public void QuickSaveThenQuickLoadInANewRunGivesBackTheDrawing()
    {
        Start();
        var drawn = Lines(Run(Polyline));
        Assert.Contains("text TextA: save", Run("keys LeftControl+S"));
        // A new host starts empty, so the lines can only come from the quick save.
        Start();
        Assert.Equal(drawn, Lines(Run("keys LeftControl+L")));
    }

    [Fact]
    public void CameraButtonsWheelPinchRightDragFitAndMarqueeMoveTheView()
    {
        Start();
        // Two touches 200 px apart and then 260 px apart make a pinch, which changes the zoom and
        // adds no node.
        var pinched = Run("touch 500 400 700 400", "touch 470 400 730 400", "untouch");
        Assert.Contains("Z:-30\n", pinched);
        Assert.Contains("text TextA:  node 0 path 0\n", pinched);
        Run("press TagCameraInit");
        Run(Polyline);
        Assert.Contains("X:-10\n", Run("press TagCameraL"));
        Assert.Contains("Z:-30\n", Run("press TagLBZoomIn"));
        // A 60 px right drag moves X from -10 to -13.
        Assert.Contains("X:-13\n", Run("rdown 640 400", "rmove 700 400", "rup 700 400"));
        Assert.Contains("Z:-40\n", Run("wheel -1"));
        // Fitting centres the view on the polyline and sets the zoom to its size.
        var fit = Run("press TagCameraInit");
        Assert.Contains("X:0\n", fit);
        Assert.Contains("Z:-15\n", fit);
        var zoomed = Run("press TagMarqueeZoom", "down 640 400", "move 660 420", "move 740 500", "up 740 500");
        Assert.Contains("Z:-4\n", zoomed);
        Assert.Contains("X:1\n", zoomed);
    }

    [Fact]
    public void DisplayAidsChangeAndAreRememberedInTheNextRun()
    {
        Start();
        Run(Polyline);
        var screen = Run("press TagGridOnOff", "press TagGridPitchUp", "press TagSnapOnOff", "press TagNodeShowOnOff");
        Assert.DoesNotContain("gridDot", screen);
        Assert.Contains("TextGridPitch: 2 mm", screen);
        // Hidden nodes are drawn at scale 0.
        Assert.Equal(0f, Named("n_0_1").transform.localScale.x);
        PlayerPrefs.Save();
        Start();
        screen = Run("press TagNodeAdd", "click 640 400", "click 660 410");
        Assert.DoesNotContain("gridDot", screen);
        Assert.Contains("TextGridPitch: 2 mm", screen);
        // With snap off, the click keeps its fraction.
        Assert.Contains("node n_0_1 (1.15,0.575)", screen);
        Assert.Equal(0f, Named("n_0_0").transform.localScale.x);
    }

    [Fact]
    public void TracingPictureIsShownSizedCommittedAndHidden()
    {
        Start();
        Run("press TagDialogSprite", "slider sliderSpriteSize 150");
        Assert.True(Named("bgsprite").activeSelf);
        // Slider 150 gives scale 15, and field 50 gives 5 below.
        Assert.Equal(15f, Named("bgsprite").transform.localScale.x);
        // The reopened dialog shows 100 again while the scale stays at 5.
        Assert.Contains("input inputSpriteSize: 100", Run("type inputSpriteSize 50", "press TagSpriteCommit", "press TagDialogSprite"));
        Assert.Equal(5f, Named("bgsprite").transform.localScale.x);
        Run("press TagSpriteHide");
        Assert.False(Named("bgsprite").activeSelf);
    }

    [Fact]
    public void ShiftCtrlUSwitchesUnlockAndTheNextRunRemembersIt()
    {
        // The origin map is set as in the online tests, pointing at local port 9.
        Environment.SetEnvironmentVariable("WEB_ORIGIN_MAP", "https://svg-server.example=http://127.0.0.1:9");
        Start();
        Assert.Contains("buttons: TagNew", Run("press TagDialogFile"));
        // After Shift+Ctrl+U the file dialog no longer offers TagNew.
        Assert.DoesNotContain("TagNew", Run("press TagDialogClose", "frames 3", "keys LeftShift+LeftControl+U", "press TagDialogFile"));
        PlayerPrefs.Save();
        Start();
        Assert.DoesNotContain("TagNew", Run("press TagDialogFile"));
        Environment.SetEnvironmentVariable("WEB_ORIGIN_MAP", null);
    }

    [Fact]
    public void EmptyBoardIsNotQuickSavedAndOffersNoSvgSave()
    {
        Start();
        Assert.DoesNotContain("TextA: save", Run("keys LeftControl+S"));
        // Quick save writes saveData.txt in DataDir; on an empty board nothing is written and
        // TagSave is not offered.
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(DataDir, "saveData.txt")));
        Assert.Contains("buttons: TagNew TagLoad TagDialogClose", Run("press TagDialogFile"));
    }

    [Fact]
    public void GridPitchDownIsOfferedOnlyAboveOneMillimetre()
    {
        Start();
        // At the starting pitch TagGridPitchDown is hidden; one step up shows it and one step down
        // hides it again.
        Assert.DoesNotContain("TagGridPitchDown", Run("frames 1"));
        Assert.Contains("TagGridPitchDown", Run("press TagGridPitchUp"));
        Assert.DoesNotContain("TagGridPitchDown", Run("press TagGridPitchDown"));
    }
}
