using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the example host in this process: a fresh engine with its own PlayerPrefs file, the
/// example's scenes and its typed commands. The game server runs in this process too.
/// </summary>
static class Host
{
    public static readonly int webPort = FreePort();
    public static readonly GameServer web = GameServer.Start(webPort);
    static StringWriter log = new StringWriter();

    /// <summary>What the game printed since the last Start.</summary>
    public static string Log { get { lock (log) { return log.ToString(); } } }

    /// <summary>Loads the scene fresh; prefs is the PlayerPrefs file's JSON, or null to keep the last
    /// file; without web the game server's address has nothing listening.</summary>
    public static void Start(string scene, string prefs = "{}", bool web = true)
    {
        Environment.SetEnvironmentVariable("UNITY_WEB_BASE", "http://127.0.0.1:" + (web ? webPort : 1));
        Environment.SetEnvironmentVariable("UNITY_NETWORK_ADDRESS", "127.0.0.1");
        if (prefs != null)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, prefs);
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", file);
        }
        log = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(log));
        Board.isTutorial = false;
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Program.Frame();
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            if (line.StartsWith("wait "))
            {
                Seconds(float.Parse(line.Substring(5)));
                continue;
            }
            Program.Run(line);
            Program.Frame();
        }
    }

    public static void Seconds(float seconds)
    {
        for (int i = 0; i < seconds * 60; i++)
        {
            Program.Frame();
        }
    }

    /// <summary>Steps frames until the condition holds; answers from other processes come in real time.</summary>
    public static void Until(Func<bool> condition, int seconds = 20)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Program.Frame();
            Thread.Sleep(1);
        }
    }

    static void Assert(bool condition, string message)
    {
        if (!condition)
        {
            throw new TimeoutException(message);
        }
    }

    public static GameObject Find(string name) { return Program.Find(name); }
    public static string Text(string name) { return Find(name).GetComponent<Text>().text; }
    public static bool Open(string name) { return Find(name).activeInHierarchy; }
    public static string[] Sprites<T>(string parent) where T : Component
    {
        return Find(parent).transform.Cast<Transform>().Select(t => t.GetComponent<T>()).Where(c => c != null)
            .Select(c => ((c as SpriteRenderer)?.sprite ?? (c as Image)?.sprite)?.name).ToArray();
    }

    /// <summary>A form posted to the game server, as another device would.</summary>
    public static string Post(string page, params string[] fields)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            form[fields[i]] = fields[i + 1];
        }
        using (HttpClient client = new HttpClient())
        {
            return client.PostAsync("http://127.0.0.1:" + webPort + "/fivecards/server/" + page, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>The example as a process: the dedicated server (ten times faster than real time, back
    /// once it listens and its first frames, where the round clock stands at zero, have run), or
    /// another client that types the given commands.</summary>
    public static Process Example(string args, params string[] commands)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "example.dll") + "\" " + args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        info.Environment["UNITY_PLAYERPREFS"] = Path.GetTempFileName();
        Process p = Process.Start(info);
        p.OutputDataReceived += (s, e) => { };
        p.BeginOutputReadLine();
        foreach (string command in commands)
        {
            p.StandardInput.WriteLine(command);
        }
        for (int i = 0; i < 100 && args.Contains("--server"); i++)
        {
            try
            {
                new TcpClient("127.0.0.1", 7777).Close();
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        Thread.Sleep(1500);
        return p;
    }
}
