// A replacement for the drawing server (https://svg-server.example) that the client in src/ posts
// to, which can't be had. Written from the client's calls only (MainCs.Update.cs,
// MainCs.DrawingDialogs.cs): list, upload and download on the app and the lock addresses.
// It listens on 127.0.0.1 and keeps what is uploaded in a folder:
//   accounts.txt       one "mail<TAB>password" line per account; the user id is the line number
//   N/                 upload N: user, date, memo, data (key5 layer text)
// Usage: mono DrawingServer.exe PORT FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class DrawingServer
{
    const int UploadLimit = 20;
    readonly HttpListener listener = new HttpListener();
    readonly string folder;

    public DrawingServer(int port, string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static void Main(string[] args)
    {
        var server = new DrawingServer(int.Parse(args[0]), args[1]);
        server.Start();
        Console.WriteLine("drawing server replacement on http://127.0.0.1:" + args[0] + "/, storing in " + args[1]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                lock (this) Answer(context);
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    void Answer(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath;
        var form = Form(new StreamReader(context.Request.InputStream).ReadToEnd());
        string body;
        int status = 200;
        switch (path)
        {
            case "/svgCreator/app/downloadList.php": body = List(form, false); break;
            case "/svgCreator/svg/downloadList_svg.php": body = List(form, true); break;
            case "/svgCreator/app/upload.php": body = Upload(form); break;
            case "/svgCreator/app/downloadSvgData.php":
            case "/svgCreator/svg/downloadSvgData_svg.php": body = Download(form); break;
            default: body = "not found"; status = 404; break;
        }
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static Dictionary<string, string> Form(string text) =>
        text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
            .ToDictionary(p => Decode(p[0]), p => p.Length > 1 ? Decode(p[1]) : "");

    static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    static string Get(Dictionary<string, string> form, string key) => form.TryGetValue(key, out var v) ? v : "";

    /// <summary>The user id for key1/key2: a new account for an unknown mail with a password, 0
    /// for a wrong password or an empty one.</summary>
    int UserId(Dictionary<string, string> form)
    {
        string mail = Get(form, "key1"), pass = Get(form, "key2");
        var file = Path.Combine(folder, "accounts.txt");
        var accounts = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
        int i = accounts.FindIndex(a => a.Split('\t')[0] == mail);
        if (i >= 0) return accounts[i] == mail + "\t" + pass ? i + 1 : 0;
        if (mail == "" || pass == "") return 0;
        File.AppendAllText(file, mail + "\t" + pass + "\n");
        return accounts.Count + 1;
    }

    IEnumerable<string> Uploads() =>
        Directory.GetDirectories(folder).Select(Path.GetFileName).Where(n => n.All(char.IsDigit)).OrderBy(int.Parse);

    string Read(string id, string name) => File.ReadAllText(Path.Combine(folder, id, name));

    /// <summary>"limit!date^memo^user^id!...!": the user's uploads (app address), or everyone's
    /// (lock address, which asks for no account).</summary>
    string List(Dictionary<string, string> form, bool everyone)
    {
        int user = everyone ? 0 : UserId(form);
        if (!everyone && user == 0) return "passcheckNG!";
        var s = new StringBuilder(UploadLimit + "!");
        foreach (var id in Uploads().Where(id => everyone || Read(id, "user") == user.ToString()))
            s.Append(Read(id, "date") + "^" + Read(id, "memo") + "^" + Read(id, "user") + "^" + id + "!");
        return s.ToString();
    }

    string Upload(Dictionary<string, string> form)
    {
        int user = UserId(form);
        if (user == 0) return "passcheckNG";
        var dir = Path.Combine(folder, (Uploads().Select(int.Parse).DefaultIfEmpty(0).Max() + 1).ToString());
        Directory.CreateDirectory(dir);
        foreach (var f in new[] { ("user", user.ToString()), ("date", DateTime.Now.ToString("yyyy-MM-dd HH:mm")), ("memo", Get(form, "key6")),
                     ("data", Get(form, "key5")) })
            File.WriteAllText(Path.Combine(dir, f.Item1), f.Item2);
        return "OK";
    }

    string Download(Dictionary<string, string> form)
    {
        string id = Get(form, "key2");
        return Uploads().Contains(id) && Read(id, "user") == Get(form, "key1") ? "OK!" + Read(id, "data") : "NG";
    }
}
