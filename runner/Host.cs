// The runner: does the Unity player's part and no more. It creates the object with MainCs, runs
// the stand-in engine's frames, feeds the input commands it is given (one a line) and prints the
// screen as text. The commands are listed in the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

/// <summary>
/// Owns the MainCs under test, turns each command line into input state plus engine frames, and
/// reads back what is shown through Screen.
/// </summary>
public class Host
{
    public MainCs Main { get; }
    readonly TextWriter output;

    public Host(TextWriter output)
    {
        this.output = output;
        Engine.Reset();
        // Every VectorLine is dropped before MainCs is created, so lines from an earlier Host
        // never reach Screen.
        VectorLine.All.Clear();
        Main = new GameObject("Main").AddComponent<MainCs>();
        // The player shows a few frames before any input can land.
        for (int i = 0; i < 3; i++) Engine.Frame();
    }

    /// <summary>Runs one command line; returns false for an unknown or impossible command.</summary>
    public bool Run(string line)
    {
        // A null separator array splits on any whitespace, and empty entries are removed, so
        // repeated spaces between arguments are harmless.
        var a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # count as handled and run no frame.
        if (a.Length == 0 || a[0].StartsWith("#")) return true;
        // rest is everything after the command word with inner spaces kept, which lets click, type
        // and file pass whole argument strings on.
        string rest = line.Trim().Substring(a[0].Length).Trim();
        switch (a[0])
        {
            // An unknown or hidden id leaves FirstOrDefault with a default pair whose Value is
            // null, so Click returns false.
            case "press": return Click(ShownButtons().FirstOrDefault(b => b.Key == a[1]).Value);
            // The index counts Rows in the order Screen prints them; an index past the end gives
            // null and false.
            case "row": return Click(Rows().ElementAtOrDefault(int.Parse(a[1]))?.gameObject);
            case "down": case "move": case "up": case "rdown": case "rmove": case "rup":
                Input.mousePosition = new Vector3(F(a[1]), F(a[2]), 0);
                // An r prefix picks mouse button 1, otherwise 0; a name ending in up releases it.
                // For example, rdown 10 20 holds button 1 at (10, 20), while move and rmove only
                // set the position.
                if (a[0] != "move" && a[0] != "rmove") Input.HeldMouse[a[0][0] == 'r' ? 1 : 0] = !a[0].EndsWith("up");
                Engine.Frame();
                return true;
            case "click":
                return Run("down " + rest) && Run("up " + rest);
            // The wheel value is not reset after the frame.
            case "wheel": Input.ScrollWheel = F(a[1]); Engine.Frame(); return true;
            case "keys":
                // Each name joined by + must be a KeyCode name, for example LeftControl+Z; the
                // keys are held for one frame and released on the next.
                foreach (var k in a[1].Split('+')) Input.HeldKeys.Add((KeyCode)Enum.Parse(typeof(KeyCode), k));
                Engine.Frame();
                Input.HeldKeys.Clear();
                Engine.Frame();
                return true;
            case "touch":
                // All touches in one command share one phase: Began when none were present, Moved
                // otherwise. Coordinates are read in pairs, and a trailing odd value is ignored.
                var phase = Input.touchCount == 0 ? TouchPhase.Began : TouchPhase.Moved;
                Input.Touches.Clear();
                for (int i = 1; i + 1 < a.Length; i += 2)
                    Input.Touches.Add(new Touch { position = new Vector2(F(a[i]), F(a[i + 1])), phase = phase });
                Engine.Frame();
                return true;
            case "untouch":
                // Touches keep their positions but are marked Ended for the next frame.
                for (int i = 0; i < Input.touchCount; i++) Input.Touches[i] = new Touch { position = Input.Touches[i].position, phase = TouchPhase.Ended };
                Engine.Frame();
                return true;
            case "type":
                var field = Find<InputField>(a[1]);
                if (field == null) return false;
                // The text is what follows the field name, so it may contain spaces; onEndEdit is
                // raised by hand as if editing had finished.
                field.text = rest.Substring(a[1].Length).Trim();
                field.onEndEdit.Invoke(field.text);
                Engine.Frame();
                return true;
            case "slider":
                var slider = Find<Slider>(a[1]);
                if (slider == null) return false;
                slider.value = F(a[2]);
                Engine.Frame();
                return true;
            case "toggle":
                var toggle = Find<Toggle>(a[1]);
                if (toggle == null) return false;
                // Any value other than on turns the toggle off.
                toggle.isOn = a[2] == "on";
                Engine.Frame();
                return true;
            case "frames": for (int i = int.Parse(a[1]); i > 0; i--) Engine.Frame(); return true;
            case "wait":
                // Runs at most 300 rounds of a 10 ms sleep and a frame, about three seconds, and
                // always runs at least one frame before checking Busy.
                for (int i = 0; i < 300; i++) { System.Threading.Thread.Sleep(10); Engine.Frame(); if (!Busy()) break; }
                return true;
            case "screen": output.Write(Screen()); return true;
            // Only arms the timer and returns; the command that opens the dialog must come after
            // this one.
            case "file": AnswerFileDialog(rest); return true;
            default: return false;
        }
    }

    /// <summary>When the next file dialog is open (its modal loop runs the timer), types the path into
    /// its focused file-name box and presses its OK button, or presses Cancel for "cancel".</summary>
    static void AnswerFileDialog(string path)
    {
        // A Windows Forms timer ticks only while a message loop runs, which is the open dialog's
        // modal loop.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // The last open form with an AcceptButton is taken as the dialog; until one exists,
            // each tick returns and the timer keeps running.
            var form = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault(f => f.AcceptButton != null);
            if (form == null) return;
            // Disposing on the first match means one file command answers exactly one dialog.
            timer.Dispose();
            if (path == "cancel") { ((System.Windows.Forms.Button)form.CancelButton).PerformClick(); return; }
            form.ActiveControl.Text = path;
            ((System.Windows.Forms.Button)form.AcceptButton).PerformClick();
        };
        timer.Start();
    }

    /// <summary>
    /// Invariant culture makes 1.5 parse the same under any locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only the value non counts as idle, so wait ends early only once postRet reads non.
    /// </summary>
    bool Busy() => Field("postRet").ToString() != "non";
    object Field(string name) => typeof(MainCs).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main);

    static bool Click(GameObject button)
    {
        if (button == null) return false;
        // The button's onClick runs directly, without pointer events, and then one frame advances.
        button.GetComponent<Button>().onClick.Invoke();
        Engine.Frame();
        return true;
    }

    static T Find<T>(string name) where T : Component =>
        Engine.Objects.Where(o => o.name == name && Shown(o)).SelectMany(o => o.Components).OfType<T>().FirstOrDefault();

    /// <summary>Active, under enabled canvases, and not on a panel slid out of view.</summary>
    static bool Shown(GameObject o)
    {
        if (!o.activeInHierarchy) return false;
        // Walks from the object up to the root; a disabled canvas or a hidden panel anywhere on
        // that chain hides the object.
        for (var t = o.transform; t != null; t = t.parent)
        {
            foreach (var c in t.gameObject.Components)
            {
                if (c is Canvas canvas && !canvas.enabled) return false;
                if (c is PanelCs panel && !PanelShown(panel)) return false;
            }
        }
        return true;
    }

    static bool PanelShown(PanelCs panel)
    {
        T Get<T>(string name) => (T)typeof(PanelCs).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        // A panel counts as shown only when its local x matches startPos.x plus initPos.x, so a
        // panel partway through sliding counts as hidden.
        return Mathf.Approximately(panel.transform.localPosition.x, Get<Vector3>("startPos").x + Get<Vector2>("initPos").x);
    }

    public IEnumerable<KeyValuePair<string, GameObject>> ShownButtons() =>
        ((Dictionary<string, GameObject>)Field("ButtonList")).Where(b => Shown(b.Value));

    static IEnumerable<ItemButtonClick> Rows() =>
        Engine.Objects.Where(Shown).SelectMany(o => o.Components).OfType<ItemButtonClick>();

    /// <summary>The screen as text: texts shown, tool buttons shown, list rows, the lines given to
    /// the renderer, the node markers and the tracing picture.</summary>
    public string Screen()
    {
        var s = new StringBuilder("== screen ==\n");
        foreach (var o in Engine.Objects.Where(Shown))
            foreach (var t in o.Components.OfType<Text>().Where(t => t.enabled && t.text != ""))
                s.AppendLine($"text {o.name}: {t.text}");
        foreach (var o in Engine.Objects.Where(Shown))
            foreach (var f in o.Components.OfType<InputField>())
                s.AppendLine($"input {o.name}: {f.text}");
        s.AppendLine("buttons: " + string.Join(" ", ShownButtons().Select(b => b.Key)));
        int row = 0;
        foreach (var r in Rows())
            s.AppendLine($"row {row++}: " + string.Join(" | ", Texts(r.transform.parent.parent).Select(t => t.text)));
        foreach (var l in VectorLine.All.Where(l => l.points3.Count > 0))
        {
            s.Append($"line {l.name} {l.lineType}:");
            // Points lines report only their count.
            if (l.lineType == LineType.Points) { s.AppendLine($" {l.points3.Count} points"); continue; }
            for (int i = 0; i < l.points3.Count; i++)
                s.Append(l.lineType == LineType.Discrete && i % 2 == 1 ? "-" : " ").Append(P(l.points3[i]));
            if (l.lineType == LineType.Discrete && l.Colors.Count > 0) s.Append(" colours " + string.Join(" ", l.Colors));
            s.AppendLine();
        }
        // Node markers need only be active, not Shown, and each one must carry a MeshRenderer for
        // its colour.
        foreach (var o in Engine.Objects.Where(o => o.activeInHierarchy && o.Components.OfType<NodeCS>().Any()))
        {
            var n = o.GetComponent<NodeCS>();
            s.AppendLine($"node {o.name} {P(o.transform.position)}{(n.IsSelected ? " selected" : "")} {o.GetComponent<MeshRenderer>().material.color}");
        }
        foreach (var r in Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<SpriteRenderer>().Where(r => r.sprite != null))
            s.AppendLine($"sprite {r.gameObject.name} {r.sprite.texture.width}x{r.sprite.texture.height} scale {r.transform.localScale.x:0.###}");
        return s.ToString();
    }

    static IEnumerable<Text> Texts(Transform t) =>
        t.gameObject.Components.OfType<Text>().Concat(t.Cast<Transform>().SelectMany(Texts));

    /// <summary>
    /// (1.23456, -2) prints as (1.235,-2), with z dropped.
    /// </summary>
    static string P(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###})", v.x, v.y);
}
