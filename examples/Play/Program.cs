// Does the engine host's part and no more: creates the GameBootstrap object, steps frames,
// and reads one command a line from standard input:
//   hold KEYS N     keys such as d or w,d held for N frames
//   press KEY       one frame
//   wait N          N frames with nothing held
//   click CAPTION   the button with that caption (or the first whose caption starts so)
//   type N TEXT     into the Nth text field on screen
//   show            everything the last frame drew, in order
// End of input is the window closing. Log lines, sounds and opened URLs print as they come.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using KhmerAdventure.Core;
using UnityEngine;

new GameObject("Bootstrap").AddComponent<GameBootstrap>();
Run(1);

string line;
while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#")) continue;
    string rest = words.Length > 1 ? words[1].Trim() : "";
    try
    {
        switch (words[0])
        {
            case "hold":
                string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Engine.Hold(parts[0].Split(','));
                Run(parts.Length > 1 ? int.Parse(parts[1]) : 1);
                Engine.Hold();
                break;
            case "press":
                Engine.Hold(rest);
                Run(1);
                // Let go for a frame, so the next press is a new one.
                Engine.Hold();
                Run(1);
                break;
            case "wait":
                Run(rest.Length > 0 ? int.Parse(rest) : 1);
                break;
            case "click":
                var buttons = Engine.Drawn.Where(i => i.Kind == "Button").Select(i => i.Text).ToList();
                string caption = buttons.FirstOrDefault(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase))
                              ?? buttons.FirstOrDefault(b => b.StartsWith(rest, StringComparison.OrdinalIgnoreCase));
                if (caption == null) { Console.WriteLine($"No button '{rest}' on screen. Buttons: {string.Join(" | ", buttons)}"); break; }
                Engine.Click(caption);
                // The frame with the click, then one that draws what it led to.
                Run(2);
                break;
            case "type":
                string[] field = rest.Split(' ', 2);
                int fields = Engine.Drawn.Count(i => i.Kind is "TextField" or "PasswordField");
                int n = int.Parse(field[0]);
                if (n < 1 || n > fields) { Console.WriteLine($"No text field {n} on screen ({fields} shown)."); break; }
                Engine.Type(n, field.Length > 1 ? field[1] : "");
                Run(1);
                break;
            case "show":
                var player = UnityEngine.Object.FindAnyObjectByType<KhmerAdventure.Player.PlayerController>();
                Console.WriteLine($"  Player at {(Vector2)player.transform.position}, camera at {(Vector2)Camera.main.transform.position}");
                foreach (var item in Engine.Drawn)
                    Console.WriteLine($"  {item.Kind,-13} {Regex.Replace(item.Text, "<[^>]*>", "")}{(item.Enabled ? "" : "  (disabled)")}");
                break;
            default:
                Console.WriteLine("Commands: hold KEYS N, press KEY, wait N, click CAPTION, type N TEXT, show");
                break;
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        Console.WriteLine(e.Message);
    }
}
Engine.Quit();

static void Run(int frames)
{
    for (int i = 0; i < frames && !Engine.HasQuit; i++) Engine.Step();
}
