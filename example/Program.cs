// The Unity player's part for DomeShift, and no more: it starts play through the game's own bootstrap
// (or, with --edit, does the editor's part for a scene that is not playing), runs 1/30 s frames and
// reads one command a line from standard input. After each command it prints the labels that the last
// frame drew, on one line, and any sound cues played.
using System;
using System.Globalization;
using System.Linq;
using DomeShift;
using UnityEngine;

bool edit = args.Contains("--edit");
EngineHost.Reset();
// In play mode the game's bootstrap creates everything; in edit mode a designer adds DomeEnvironment.
if (edit) new GameObject("Bio-Dome").AddComponent<DomeEnvironment>();
else EngineHost.StartPlay(typeof(DomeGame).Assembly);
EngineHost.Frame();
Report();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (word.Length == 0) continue;
    float F(int i) => float.Parse(word[i], CultureInfo.InvariantCulture);
    // Enum.Parse also takes numbers, which are not KeyCode names.
    KeyCode[] Keys(int from, int to) => word[from..to].Select(k => char.IsLetter(k[0]) ? Enum.Parse<KeyCode>(k, true) : throw new ArgumentException("not a key name: " + k)).ToArray();
    try
    {
        switch (word[0])
        {
            case "press": EngineHost.Press(Keys(1, word.Length)); break;
            case "hold": EngineHost.Hold(int.Parse(word[^1]), Keys(1, word.Length - 1)); break;
            case "click": EngineHost.Click(F(1), F(2)); break;
            case "drag": EngineHost.Drag(int.Parse(word[1]), F(2), F(3), F(4), F(5)); break;
            case "scroll": EngineHost.Scroll(F(1)); break;
            case "type": EngineHost.Type(line.TrimStart().Substring(4).TrimStart()); break;
            case "wait": EngineHost.Frames(int.Parse(word[1])); break;
            case "focus": EngineHost.Focus(word[1] == "on"); break;
            case "set":
                EngineHost.SetField(EngineHost.Find<DomeEnvironment>(), word[1], word[2]);
                EngineHost.Frame();
                break;
            case "screen":
                foreach (var label in EngineHost.Labels.Where(l => l.Text.Length > 0))
                    Console.WriteLine($"{label.Text}  [{label.Pixels.x:0}, {label.Pixels.y:0}, {label.Pixels.width:0} x {label.Pixels.height:0}]");
                continue;
            case "scene":
                foreach (GameObject root in EngineHost.SceneRoots.ToArray()) Print(root.transform, word.Length > 1 ? int.Parse(word[1]) : 2, 0);
                continue;
            case "quit": return;
            default: Console.WriteLine("unknown command: " + word[0]); continue;
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        Console.WriteLine("bad command: " + e.Message);
        continue;
    }
    Report();
}

static void Report()
{
    string labels = string.Join(" | ", EngineHost.Labels.Select(l => l.Text).Where(t => t.Length > 0));
    if (labels.Length > 0) Console.WriteLine(labels);
    var sounds = EngineHost.TakeSounds();
    if (sounds.Count > 0) Console.WriteLine("sound: " + string.Join(", ", sounds));
}

static void Print(Transform t, int depth, int indent)
{
    Vector3 p = t.position;
    Console.WriteLine($"{new string(' ', indent * 2)}{t.gameObject.name} ({p.x:0.##}, {p.y:0.##}, {p.z:0.##})" +
        (t.gameObject.activeSelf ? "" : " [inactive]") + (t.childCount > 0 && depth == 0 ? $" +{t.childCount}" : ""));
    if (depth > 0) for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth - 1, indent + 1);
}
