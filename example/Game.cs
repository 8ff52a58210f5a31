/*
 * Runs the game from text commands. The constructor switches to the invariant culture, registers
 * the scenes through GameScenes, loads scene 0 and runs two frames. Run then reads one line at a
 * time and splits it into a command and an argument. Key commands set the pressed state of
 * keyboard or mouse controls. The click, slide and screen commands search the objects that Visible
 * lists and write to the TextWriter given at construction.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The engine's part: builds the assets, registers the scenes, starts scene 0 and runs the typed lines.
public class Game
{
    readonly TextWriter output;

    public GameAssets Assets { get; } = new GameAssets();

    public Game(TextWriter output = null)
    {
        this.output = output ?? Console.Out;
        // Makes numbers in screen output and parsing ignore the host locale, so 0.5 always uses a
        // dot.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        GameScenes.Register(Assets);
        SceneManager.LoadScene(0);
        Engine.Frame();
        Engine.Frame();
    }

    public void Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        output.WriteLine("> " + line);
        // Splits only at the first space: "slide MasterVolume 0.5" gives command slide and
        // argument "MasterVolume 0.5".
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "wait":
                // Advances COUNT frames and stops early once a quit is requested; a count that
                // int.Parse rejects throws.
                for (int i = int.Parse(arg); i > 0 && !Engine.QuitRequested; i--) Engine.Frame();
                break;
            case "hold":
            case "release":
                Key(arg, words[0] == "hold");
                break;
            case "press":
                // The key stays down for exactly one frame and is then released; an unknown key
                // skips both the frame and the release.
                if (Key(arg, true)) { Engine.Frame(); Key(arg, false); }
                break;
            case "click":
                Click(arg);
                break;
            case "slide":
                Slide(arg);
                break;
            case "screen":
                Screen();
                break;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    bool Key(string name, bool down)
    {
        // The name leftButton selects the mouse button, and any other name goes to the keyboard
        // indexer; a null result is reported as unknown.
        ButtonControl control = name == "leftButton" ? Mouse.current.leftButton : Keyboard.current[name];
        if (control == null) { output.WriteLine("unknown key: " + name); return false; }
        control.isPressed = down;
        return true;
    }

    /// <summary>
    /// Lists each root of the active scene followed by its descendants, in the order
    /// GetComponentsInChildren returns them.
    /// </summary>
    static GameObject[] Visible() =>
        SceneManager.GetActiveScene().GetRootGameObjects()
            .SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).ToArray();

    // The active, interactable Button on the object named NAME, or else the one whose label starts so.
    void Click(string name)
    {
        var buttons = Visible().Select(g => g.GetComponent<Button>()).Where(b => b != null && b.interactable && b.enabled).ToList();
        // An exact object name wins over a label prefix, and within each test the first match in
        // Visible order is used.
        var button = buttons.FirstOrDefault(b => b.name == name)
            ?? buttons.FirstOrDefault(b => b.GetComponentInChildren<Text>()?.text.StartsWith(name) == true);
        if (button == null) output.WriteLine("no button to click: " + name);
        else button.onClick.Invoke();
    }

    void Slide(string arg)
    {
        // Expects NAME VALUE separated by single spaces; the value is parsed with the invariant
        // culture.
        string[] parts = arg.Split(' ');
        var slider = Visible().Select(g => g.GetComponent<Slider>()).FirstOrDefault(s => s != null && s.name == parts[0]);
        if (slider == null) output.WriteLine("no slider: " + parts[0]);
        else slider.value = float.Parse(parts[1], CultureInfo.InvariantCulture);
    }

    void Screen()
    {
        output.WriteLine($"[scene {SceneManager.GetActiveScene().name}]");
        foreach (var go in Visible())
        {
            string shows = string.Join("  ", go.GetComponents<Component>().Select(Shows).Where(s => s != null));
            var p = go.transform.position;
            // Prints x and z, not y; TrimEnd drops the trailing space when the object has nothing
            // to show.
            output.WriteLine($"{go.name} ({p.x:F2}, {p.z:F2}) {shows}".TrimEnd());
        }
    }

    static string Shows(Component c)
    {
        switch (c)
        {
            // The 0.# format keeps at most one decimal, so 37.5 of 50 prints as HP 37.5/50.
            case Health h: return $"HP {h.CurrentHealth:0.#}/{h.MaxHealth:0.#}";
            case Button b: return b.interactable ? "[button]" : "[button, disabled]";
            case Text t: return $"\"{t.text}\"";
            case Slider s: return $"slider {s.value:F2}";
            case Image i: return i.enabled && i.sprite != null ? "icon " + i.sprite.name : null;
            case Camera cam: return $"camera x={cam.transform.position.x:F2}";
            case Renderer r:
                var block = new MaterialPropertyBlock();
                r.GetPropertyBlock(block);
                // With an empty property block the tint is the SpriteRenderer's color, or white
                // for other renderers; otherwise it is the block's _Color.
                return (r is SpriteRenderer sr && sr.sprite != null ? sr.sprite.name + " " : "") + "tint " + (block.isEmpty ? (r as SpriteRenderer)?.color ?? Color.white : block.GetColor("_Color"));
            default: return null;
        }
    }
}
