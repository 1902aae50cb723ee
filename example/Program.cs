/*
 * Runs the game host from the command line, then loops forever, stepping one frame at a time and
 * pacing the frames to a fixed rate. A background thread reads standard input and puts each line
 * on a concurrent queue. The main loop takes a queued line only when no wait is counting down. Run
 * turns each line into simulated input: touches, key presses, typed text, or a reflective call to
 * a component method. Frame is the single place that steps the engine and counts frames, so the
 * frames that Drag steps also count toward the pacing.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host: starts the menu (or with --server the dedicated server's Game scene), runs frames at
/// --fps a second (60) and takes one typed command a frame from standard input.
/// </summary>
public static class Program
{
    /// <summary>
    /// Filled by the reader thread and drained by the main loop, which is why it is a concurrent
    /// queue.
    /// </summary>
    static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
    /// <summary>
    /// The frames still to pass before the next command is taken. Run sets it and Frame counts it
    /// down.
    /// </summary>
    static int waitFrames;
    static long frames;

    public static void Main(string[] args)
    {
        int fps = 60;
        int at = Array.IndexOf(args, "--fps");
        // A --fps with nothing after it, a non-number or a value of zero or less prints the usage
        // and exits, for example "--fps 0".
        if (at >= 0 && (at + 1 >= args.Length || !int.TryParse(args[at + 1], out fps) || fps <= 0))
        {
            Console.WriteLine("usage: [--server] [--fps N]");
            return;
        }
        Scenes.dedicatedServer = args.Contains("--server");
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(Scenes.dedicatedServer ? "Game" : "MainMenu");

        // End of input does not stop the host; only quit does.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            // The wait check comes first, so during a wait commands stay queued instead of being
            // dequeued and dropped.
            if (waitFrames == 0 && commands.TryDequeue(out string command) && !Run(command))
            {
                Environment.Exit(0);
            }
            Frame();
            // This is the target time for the frames run so far, minus the real time. At 60 fps
            // after 120 frames the target is 2000 ms, so a clock at 1950 ms sleeps 50 ms. When the
            // loop is behind, it does not sleep and so catches up.
            long ahead = frames * 1000 / fps - clock.ElapsedMilliseconds;
            if (ahead > 0)
            {
                Thread.Sleep((int)ahead);
            }
        }
    }

    /// <summary>Runs one command line; false for quit.</summary>
    public static bool Run(string line)
    {
        // Runs of spaces give no empty words, and a blank line does nothing.
        string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return true;
        }
        try
        {
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "show":
                    Show();
                    break;
                case "drag" when parts.Length > 1:
                    Drag(parts.Skip(1).Select(Point).ToArray());
                    break;
                case "click" when parts.Length > 2:
                    // Rest keeps the argument's inner spacing, so an argument may contain spaces.
                    Click(parts[1], parts[2], parts.Length > 3 ? Rest(line, 3) : null);
                    break;
                case "type" when parts.Length > 1:
                    InputField field = Find(parts[1])?.GetComponent<InputField>() ?? throw new Exception("no input field " + parts[1]);
                    field.text = parts.Length > 2 ? Rest(line, 2) : "";
                    field.onEndEdit.Invoke(field.text);
                    break;
                case "key" when parts.Length == 2:
                    Input.keysDown.Add(Enum.Parse<KeyCode>(parts[1]));
                    break;
                case "wait" when parts.Length == 2:
                    // Converts seconds to frames at a fixed 60 whatever --fps is: "wait 1.5" gives
                    // 90 frames, which is 3 real seconds at --fps 30.
                    waitFrames = (int)Math.Round(double.Parse(parts[1], CultureInfo.InvariantCulture) * 60);
                    break;
                // This branch is also reached by a known word with the wrong number of words, such
                // as "key" alone, because that case's when-guard fails.
                default:
                    Console.WriteLine("error: unknown command: " + line.Trim());
                    break;
            }
        }
        catch (Exception e)
        {
            // Invoke in Click wraps the called method's exception, so the inner message is the one
            // printed.
            Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
        }
        return true;
    }

    /// <summary>Steps one frame; a wait counts down by frames.</summary>
    public static void Frame()
    {
        Engine.Step();
        frames++;
        if (waitFrames > 0)
        {
            waitFrames--;
        }
    }

    /// <summary>Prints the screen: active Texts, open windows, the board and the next-card strip.</summary>
    static void Show()
    {
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        // Only active, enabled Texts that have text are printed, and continuation lines are
        // indented four spaces.
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
        {
            Console.WriteLine(text.name + ": " + text.text.Replace("\n", "\n    "));
        }
        Console.WriteLine("Windows: " + string.Join(", ", Scenes.windows.Where(w => w && w.activeInHierarchy).Select(w => w.name)));
        Board board = UnityEngine.Object.FindObjectOfType<Board>();
        if (board == null || board.allTiles == null)
        {
            return;
        }
        // Rows print from the highest y down, so the top row comes first. A missing tile or card
        // shows "-".
        for (int y = board.height - 1; y >= 0; y--)
        {
            Console.WriteLine(string.Join(" | ", Enumerable.Range(0, board.width).Select(x => board.allTiles[x, y]?.card?.CardName() ?? "-")));
        }
        Console.WriteLine("Next: " + string.Join(" | ", board.nextCards.transform.Cast<Transform>().Select(c => c.GetComponent<SpriteRenderer>().sprite?.name ?? "-")));
    }

    /// <summary>A touch over tiles: began on the first, moved over each next one, ended on the last.</summary>
    static void Drag(Vector2[] points)
    {
        // Runs one more time than there are points: three points give Began at the first, Moved at
        // the second and third, then Ended again at the third. Each touch gets its own frame.
        for (int i = 0; i <= points.Length; i++)
        {
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == points.Length ? TouchPhase.Ended : TouchPhase.Moved;
            Input.touches.Add(new Touch { position = points[Math.Min(i, points.Length - 1)], phase = phase });
            Frame();
        }
    }

    /// <summary>Grid position "x,y" to the tile's world point.</summary>
    static Vector2 Point(string text)
    {
        string[] xy = text.Split(',');
        // Only y is scaled: "2,3" becomes (2, 3.96). Text without a comma throws here, and Run
        // reports it.
        return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture) * 1.32f);
    }

    /// <summary>What a wired button does: the public method of OBJECT's component, with at most one argument.</summary>
    static void Click(string name, string method, string arg)
    {
        GameObject go = Find(name) ?? throw new Exception("no object " + name);
        // The argument count chooses between a method with no parameters and one with a single
        // parameter.
        int count = arg == null ? 0 : 1;
        foreach (Component c in go.GetComponents<Component>())
        {
            // The first component, in GetComponents order, with a public method of that name and
            // parameter count wins.
            MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == count);
            if (m != null)
            {
                m.Invoke(c, count == 0 ? null : new[] { Argument(arg, m.GetParameters()[0].ParameterType) });
                return;
            }
        }
        throw new Exception("no method " + method + " with " + count + " argument(s) on " + name);
    }

    static object Argument(string arg, Type type)
    {
        // An argument for a GameObject or Component parameter names a scene object. For a
        // component type, the object's first matching component is used, or null if it has none.
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            GameObject go = Find(arg) ?? throw new Exception("no object " + arg);
            return type == typeof(GameObject) ? go : go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
        }
        // Enums are parsed by name. Other types are converted with the invariant culture, so "1.5"
        // becomes 1.5f for a float parameter.
        return type.IsEnum ? Enum.Parse(type, arg) : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>A scene object by name, active ones first; "NAME#N" is the Nth (from 1) of that name.</summary>
    public static GameObject Find(string spec)
    {
        int n = 1;
        int hash = spec.LastIndexOf('#');
        if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out n))
        {
            spec = spec.Substring(0, hash);
        }
        else
        {
            // A failed TryParse left n at 0. For example "Tile#x" stays the whole name, while
            // "Tile#2" picks the second "Tile".
            n = 1;
        }
        // This includes inactive objects. The sort is stable, so objects of equal activity keep
        // their order. An n below 1 skips nothing.
        return Resources.FindObjectsOfTypeAll<GameObject>()
            .Where(g => g.name == spec && !IsPrefab(g))
            .OrderBy(g => g.activeInHierarchy ? 0 : 1)
            .Skip(n - 1).FirstOrDefault();
    }

    /// <summary>Prefab parts: their root is set active yet is not active in the scene.</summary>
    static bool IsPrefab(GameObject go)
    {
        GameObject root = go.transform.root.gameObject;
        return root.activeSelf && !root.activeInHierarchy;
    }

    /// <summary>The line after its first n words.</summary>
    static string Rest(string line, int n)
    {
        string rest = line.Trim();
        for (int i = 0; i < n; i++)
        {
            // Each pass drops the first word and the spaces after it. The callers pass an n
            // smaller than the word count, so IndexOf always finds a space.
            rest = rest.Substring(rest.IndexOf(' ')).TrimStart();
        }
        return rest;
    }
}
