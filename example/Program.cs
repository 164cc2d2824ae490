// The start: does the host's part and no more. It creates the game's objects, loads the plugin as
// BepInEx's chain loader does, then reads the game's events from standard input, one line each, and
// runs one frame of 0.1 s after each line. At end of input it unloads the plugin.
//   key <KeyCode>                   that key is down for the next frame (Return is the player's Enter)
//   wait <seconds>                  frames until that much unscaled time has passed
//   message <TopLeft|Center> <text> the game shows a HUD message
//   unlock <topic> <description>    the game shows an unlock message
//   chat <text>                     an incoming chat message
using System;
using System.Collections.Generic;
using System.Globalization;
using NoMessageHudToggle;
using UnityEngine;

public static class Host
{
    public const float FrameTime = 0.1f;

    public static readonly List<GameObject> Objects = new List<GameObject>();

    public static GameObject PluginObject { get; private set; }

    private static bool _chatWindowShown;

    public static void Main()
    {
        Load();
        for (string line; (line = System.Console.ReadLine()) != null;)
        {
            Handle(line);
        }
        Unload();
    }

    public static void Load()
    {
        Objects.Clear();
        Create<MessageHud>("MessageHud");
        Create<Chat>("Chat");
        _chatWindowShown = false;
        // BepInEx's chain loader adds each plugin to its manager GameObject; AddComponent runs Awake.
        PluginObject = Create<NoMessageHudTogglePlugin>("BepInEx_Manager");
    }

    public static void Unload()
    {
        UnityEngine.Object.Destroy(PluginObject);
        Objects.Remove(PluginObject);
    }

    public static void Handle(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string[] rest = (words.Length > 1 ? words[1] : "").Split(' ', 2);
        string last = rest.Length > 1 ? rest[1] : "";
        switch (words[0])
        {
            case "key":
                Input.KeysDown.Add(Enum.Parse<KeyCode>(rest[0], ignoreCase: true));
                break;
            case "wait":
                float end = Time.unscaledTime + float.Parse(rest[0], CultureInfo.InvariantCulture);
                while (Time.unscaledTime + FrameTime <= end)
                {
                    Frame();
                }
                break;
            case "message":
                MessageHud.instance.ShowMessage(
                    Enum.Parse<MessageHud.MessageType>(rest[0], ignoreCase: true), last, 0, null, false, true);
                break;
            case "unlock":
                MessageHud.instance.QueueUnlockMsg(null, rest[0], last);
                break;
            case "chat":
                Chat.instance.AddString(words.Length > 1 ? words[1] : "");
                break;
            default:
                System.Console.WriteLine("Unknown line: " + line);
                break;
        }
        Frame();
    }

    /// <summary>One frame: time moves on, every GameObject gets Update, and the pressed keys are let go.</summary>
    public static void Frame()
    {
        Time.unscaledTime += FrameTime;
        foreach (GameObject gameObject in Objects.ToArray())
        {
            gameObject.SendMessage("Update");
        }
        Input.KeysDown.Clear();
        bool shown = Chat.instance.m_chatWindow.gameObject.activeSelf;
        if (shown != _chatWindowShown)
        {
            _chatWindowShown = shown;
            System.Console.WriteLine("Chat window: " + (shown ? "shown" : "hidden"));
        }
    }

    private static GameObject Create<T>(string name) where T : Component, new()
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<T>();
        Objects.Add(gameObject);
        return gameObject;
    }
}
