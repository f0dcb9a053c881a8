// The start: plays the phone and the Unity player for the game. It creates the boot scene's
// objects, reports the GPS fix, runs frames in real time and takes typed commands (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Shearing;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    const float FrameTime = 1f / 30f;
    static readonly Queue<string> lines = new Queue<string>();
    static bool inputDone;
    static GameObject manager;

    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        if (args.Length > 0)
        {
            foreach (string l in File.ReadAllLines(args[0])) lines.Enqueue(l);
            inputDone = true;
        }
        else
        {
            new Thread(ReadInput) { IsBackground = true }.Start();
        }

        // The boot scene (0_InitialScene): one object that outlives scene loads.
        manager = new GameObject("GameManager");
        manager.AddComponent<GameManager>();
        manager.AddComponent<UCCallbackMessage>();
        manager.AddComponent<AndroidHelper>();
        manager.AddComponent<QuitGame>();
        Loom.Initialize();
        string gps = Environment.GetEnvironmentVariable("PHONE_GPS") ?? "121.4737,31.2304";

        IEnumerator<bool> command = null;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        float last = 0f;
        for (int frame = 0; !PlayerLoop.QuitRequested; frame++)
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            PlayerLoop.RunFrame(frame == 0 ? FrameTime : now - last);
            last = now;
            if (frame == 2)
            {
                // The phone's location service reports its first fix.
                manager.SendMessage("ReciveLonLat", gps);
            }
            if (command == null || !command.MoveNext())
            {
                command = null;
                string line = Next();
                if (line == null && inputDone)
                {
                    break;
                }
                if (line != null)
                {
                    command = Run(line.Trim());
                }
            }
            int sleep = (int)((FrameTime - ((float)clock.Elapsed.TotalSeconds - now)) * 1000);
            if (sleep > 0)
            {
                Thread.Sleep(sleep);
            }
        }
        PlayerLoop.Shutdown();
        Console.Out.Flush();
        return 0;
    }

    static void ReadInput()
    {
        string l;
        while ((l = Console.ReadLine()) != null)
        {
            lock (lines) lines.Enqueue(l);
        }
        inputDone = true;
    }

    static string Next()
    {
        lock (lines) return lines.Count > 0 ? lines.Dequeue() : null;
    }

    // A command runs one step a frame until it ends.
    static IEnumerator<bool> Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            yield break;
        }
        Console.WriteLine("> " + line);
        string[] words = line.Split(' ');
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "tree":
                Transform root = rest.Length > 0 ? Lookup(rest) : null;
                if (rest.Length > 0 && root == null)
                {
                    Console.WriteLine("no object " + rest);
                    yield break;
                }
                foreach (Transform t in root != null ? new[] { root } : Roots())
                {
                    Print(t, 0);
                }
                break;
            case "click":
                Click(rest);
                break;
            case "type":
                int space = rest.IndexOf(' ');
                InputField field = Get<InputField>(Lookup(space < 0 ? rest : rest.Substring(0, space)));
                if (field == null)
                {
                    Console.WriteLine("no input field " + rest);
                    yield break;
                }
                field.text = space < 0 ? "" : rest.Substring(space + 1);
                break;
            case "tap":
                Vector2 p;
                if (words.Length == 3 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y))
                {
                    p = new Vector2(x, y);
                }
                else
                {
                    Transform target = Lookup(rest);
                    if (target == null)
                    {
                        Console.WriteLine("no object " + rest);
                        yield break;
                    }
                    p = ScreenPoint(target);
                    Console.WriteLine("tap at " + p.x.ToString("0") + " " + p.y.ToString("0"));
                }
                Touch(TouchPhase.Began, p);
                yield return true;
                Touch(TouchPhase.Ended, p);
                yield return true;
                break;
            case "drag":
                Vector2 from = new Vector2(float.Parse(words[1]), float.Parse(words[2])), to = new Vector2(float.Parse(words[3]), float.Parse(words[4]));
                Touch(TouchPhase.Began, from);
                yield return true;
                for (int i = 1; i <= 10; i++)
                {
                    Touch(TouchPhase.Moved, Vector2.Lerp(from, to, i / 10f));
                    yield return true;
                }
                Touch(TouchPhase.Ended, to);
                yield return true;
                break;
            case "pinch":
                float factor = float.Parse(words[1]);
                Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
                for (int i = 0; i <= 10; i++)
                {
                    Vector2 half = new Vector2(100f * Mathf.Lerp(1f, factor, i / 10f), 0f);
                    TouchPhase phase = i == 0 ? TouchPhase.Began : i == 10 ? TouchPhase.Ended : TouchPhase.Moved;
                    Input.SetTouches(new Touch { fingerId = 0, position = centre - half, phase = phase }, new Touch { fingerId = 1, position = centre + half, phase = phase });
                    yield return true;
                }
                break;
            case "key":
                KeyCode key = words[1] == "escape" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                Input.PressKey(key);
                yield return true;
                Input.ReleaseKey(key);
                break;
            case "gps":
                manager.SendMessage("ReciveLonLat", rest);
                break;
            case "wait":
                float end = Time.realtimeSinceStartup + float.Parse(rest);
                while (Time.realtimeSinceStartup < end)
                {
                    yield return true;
                }
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command " + words[0]);
                break;
        }
    }

    // One finger on the screen; the engine also reads it as the mouse, as on a phone.
    static void Touch(TouchPhase phase, Vector2 p)
    {
        Input.SetTouches(new Touch { fingerId = 0, position = p, phase = phase, tapCount = 1 });
        Input.SetMouse(p, phase != TouchPhase.Ended);
    }

    static void Click(string path)
    {
        Transform t = Lookup(path);
        Button button = Get<Button>(t);
        Toggle toggle = Get<Toggle>(t);
        // Only the control's own interactable flag is checked here; Unity's IsInteractable also
        // refuses when a parent CanvasGroup disallows interaction.
        if (button != null && button.isActiveAndEnabled && button.interactable)
        {
            button.onClick.Invoke();
        }
        else if (toggle != null && toggle.isActiveAndEnabled && toggle.interactable)
        {
            toggle.isOn = toggle.group != null && !toggle.group.allowSwitchOff ? true : !toggle.isOn;
        }
        else
        {
            Console.WriteLine("not clickable " + path);
        }
    }

    // UI objects sit on an overlay canvas, where world position is the screen point; the rest
    // (placeholders are rect transforms too) are seen through the main camera.
    static Vector2 ScreenPoint(Transform t)
    {
        if (t is RectTransform && t.root.name.Contains("Canvas"))
        {
            return t.position;
        }
        Vector3 s = Camera.main.WorldToScreenPoint(t.position);
        return new Vector2(s.x, s.y);
    }

    // Reads a component without adding one to a placeholder, as GetComponent would.
    static T Get<T>(Transform t) where T : Component
    {
        return t == null ? null : t.GetComponents<Component>().OfType<T>().FirstOrDefault();
    }

    static IEnumerable<Transform> Roots()
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
    }

    // Finds an active object by path without creating placeholders.
    static Transform Lookup(string path)
    {
        return Lookup(Roots(), path.Split('/'), 0);
    }

    // Among active siblings of one name (rows of a list), the first the rest of the path leads on from,
    // or the one of the index given as "name[index]" (from 0, as tree shows it).
    static Transform Lookup(IEnumerable<Transform> level, string[] parts, int i)
    {
        Match m = Regex.Match(parts[i], @"^(.*)\[(\d+)\]$");
        List<Transform> same = level.Where(t => t.name == (m.Success ? m.Groups[1].Value : parts[i]) && t.gameObject.activeInHierarchy).ToList();
        foreach (Transform t in m.Success ? same.Skip(int.Parse(m.Groups[2].Value)).Take(1) : same)
        {
            Transform found = i == parts.Length - 1 ? t : Lookup(t.Cast<Transform>(), parts, i + 1);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    static void Print(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        var s = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
        List<Transform> same = (t.parent == null ? Roots() : t.parent.Cast<Transform>()).Where(c => c.name == t.name && c.gameObject.activeInHierarchy).ToList();
        if (same.Count > 1) s.Append('[').Append(same.IndexOf(t)).Append(']');
        Text text = Get<Text>(t);
        if (text != null && !string.IsNullOrEmpty(text.text)) s.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        Toggle toggle = Get<Toggle>(t);
        if (toggle != null) s.Append(toggle.isOn ? " [on]" : " [off]");
        InputField input = Get<InputField>(t);
        if (input != null) s.Append(" [input \"").Append(input.text).Append("\"]");
        Image image = Get<Image>(t);
        Sprite sprite = image == null ? Get<SpriteRenderer>(t)?.sprite : image.overrideSprite ?? image.sprite;
        if (sprite != null) s.Append(" [sprite ").Append(sprite.name).Append(']');
        if (image != null && !image.enabled) s.Append(" [hidden]");
        Button button = Get<Button>(t);
        if (button != null && !button.interactable) s.Append(" [disabled]");
        AudioSource audio = Get<AudioSource>(t);
        if (audio != null) s.Append(" [audio ").Append(audio.clip != null ? audio.clip.name : "none").Append(audio.mute ? " muted]" : "]");
        Material effect = Get<Camera>(t)?.image?.drawnWith;
        if (effect != null) s.Append(" [material ").Append(effect.name).Append(string.Concat(effect.floats.Select(f => " " + f.Key + " " + f.Value.ToString("0.###")))).Append(']');
        Console.WriteLine(s);
        foreach (Transform child in t)
        {
            Print(child, depth + 1);
        }
    }
}
