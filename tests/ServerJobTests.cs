/*
 * Runs the online jobs against DrawingServer on loopback. The constructor starts a server with its
 * own store folder, points the editor's public origin at it through WEB_ORIGIN_MAP and starts the
 * host, so each test begins logged out on an empty board. Login, Drawing and Upload chain into
 * LoginAndUpload, and "wait" lets network replies arrive before the next command. Tests read the
 * server's store folder and PlayerPrefs directly to check what was sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>J38-J42 against the drawing server's replacement, started here on a free loopback port.</summary>
[Collection("engine")]
public class ServerJobTests : EngineTest
{
    readonly string store = Path.Combine(Path.GetTempPath(), "server-test-" + Guid.NewGuid().ToString("N"));
    readonly DrawingServer server;

    /// <summary>
    /// Shift+Ctrl+U switches to unlocked mode, where the file dialog asks for a login.
    /// </summary>
    static readonly string[] Login = { "keys LeftShift+LeftControl+U", "press TagDialogFile", "wait", "press TagIdPwShow",
        "type inputFieldMail a@b.c", "type inputFieldPass pw", "press TagShowPass", "press TagIdPwCommit", "wait" };
    static readonly string[] Drawing = new[] { "press TagDialogClose" }.Concat(Polyline).ToArray();
    /// <summary>
    /// The memo holds characters the upload filters out, as J40 checks.
    /// </summary>
    static readonly string[] Upload = { "press TagDialogFile", "wait", "type inputFieldMemo square_one! 6mm", "press TagUpLoad", "wait", "frames 2" };
    static readonly string[] LoginAndUpload = Login.Concat(Drawing).Concat(Upload).ToArray();

    public ServerJobTests()
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped again so the
        // server can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        server = new DrawingServer(port, store);
        server.Start();
        // Requests for the public origin go to this local server instead.
        Environment.SetEnvironmentVariable("WEB_ORIGIN_MAP", "https://svg-server.example=http://127.0.0.1:" + port);
        Start();
    }

    public override void Dispose()
    {
        // The server is stopped before its store folder is deleted, and the variable is cleared so
        // later tests reach no server.
        server.Stop();
        Environment.SetEnvironmentVariable("WEB_ORIGIN_MAP", null);
        Directory.Delete(store, true);
        base.Dispose();
    }

    static int Nodes(string screen) => NodeLines(screen).Length;

    [Fact]
    public void J39_LoginKeepsTheCredentialsAndAWrongPasswordIsRefused()
    {
        // The mail is kept as typed, but the password is not kept in plain form.
        Assert.DoesNotContain("incorrect", Run(Login));
        Assert.Equal("a@b.c", PlayerPrefs.GetString("UserMail"));
        Assert.NotEqual("pw", PlayerPrefs.GetString("UserPass"));
        Assert.Contains("ID or password is incorrect", Run("press TagIdPwShow", "type inputFieldPass wrong", "press TagIdPwCommit", "wait"));
        // TagDialogXOpt1 closes the login dialog, so its commit button leaves the screen.
        Assert.DoesNotContain("TagIdPwCommit", Run("press TagIdPwShow", "press TagDialogXOpt1"));
    }

    [Fact]
    public void J38_FileListShowsTheUploadsAndCloses()
    {
        Run(LoginAndUpload);
        // The first upload is stored under id 1, which the list row shows.
        Assert.Contains("row 0: [      1 ]", Run("press TagDialogFile", "wait"));
        Assert.DoesNotContain("row 0", Run("press TagDialogClose"));
    }

    [Fact]
    public void J40_UploadStoresTheDrawingWithTheFilteredMemo()
    {
        Run(LoginAndUpload);
        // The underscore and the exclamation mark are gone, and the data is the same block the SVG
        // file carries.
        Assert.Equal("squareone 6mm", File.ReadAllText(Path.Combine(store, "1", "memo")));
        Assert.StartsWith("PC@1|", File.ReadAllText(Path.Combine(store, "1", "data")));
    }

    [Fact]
    public void J41_RowReplacesTheBoardAndInsertAddsAlsoWhileLocked()
    {
        Run(LoginAndUpload);
        // A 4 mm square drawn after the upload puts 8 nodes on the board before the row is picked.
        Run("press TagNodeAdd", "click 600 360", "click 680 360", "click 680 440", "click 600 440", "click 602 358");
        var screen = Run("press TagDialogFile", "wait", "row 0", "wait");
        // Picking the row replaced the board with the 4 uploaded nodes rather than adding them.
        Assert.Equal(4, Nodes(screen));
        Assert.Contains("node n_0_0 (-6,6)", screen);
        Assert.Equal(8, Nodes(Run("press TagInsert", "wait", "row 0", "wait")));
        // Shift+Ctrl+U switches back, and Insert still adds the 4 nodes.
        Assert.Equal(12, Nodes(Run("keys LeftShift+LeftControl+U", "press TagInsert", "wait", "row 0", "wait")));
    }

    [Fact]
    public void J42_LinkOpensTheAppPageOrTheLockPage()
    {
        var console = Console.Out;
        var opened = new StringWriter();
        Console.SetOut(opened);
        // The OpenURL calls are captured from console output.
        try { Run(Login.Concat(new[] { "press TagLink", "press TagDialogClose", "keys LeftShift+LeftControl+U", "press TagInsert", "wait", "press TagLink" }).ToArray()); }
        finally { Console.SetOut(console); }
        // The replace drops another console line so only the two OpenURL lines are compared: the
        // unlocked link opens the app page and the locked one the download page.
        Assert.Equal("OpenURL https://svg-server.example/svgCreator/\nOpenURL https://svg-server.example/download\n", opened.ToString().Replace("scU\n", ""));
    }

    [Fact]
    public void AListThatIsAnErrorTextLeavesTheEditorWorking()
    {
        server.Stop();
        var errorServer = new HttpListener();
        errorServer.Prefixes.Add(Environment.GetEnvironmentVariable("WEB_ORIGIN_MAP").Split('=')[1] + "/");
        errorServer.Start();
        // Only one request is answered, with a plain text body in place of a file list.
        errorServer.BeginGetContext(r => errorServer.EndGetContext(r).Response.Close(System.Text.Encoding.UTF8.GetBytes("Fatal error"), false), null);
        try { Run("keys LeftShift+LeftControl+U", "press TagDialogFile", "wait", "frames 2"); }
        finally { errorServer.Close(); }
        // A node can still be added after the failed list, so the editor kept working.
        Assert.Contains("selected node 1 path 1", Run("press TagDialogClose", "press TagNodeAdd", "click 600 360"));
    }

    [Fact]
    public void StoppedServerShowsTheNetworkErrorDialog()
    {
        server.Stop();
        Assert.Contains("text TextMessage: network error", Run("keys LeftShift+LeftControl+U", "press TagDialogFile", "wait"));
    }
}
