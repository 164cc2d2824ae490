// Stand-in for the game's own classes that the plugin patches or reads, in the global namespace as in
// the game. They do the game's visible work in plain form: MessageHud shows messages as lines on
// standard output and keeps its message log; Chat opens its window for incoming messages and on Enter.
// The host (example, tests) sets the flags that the player's state stands for.
using System.Collections.Generic;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    public bool m_showDespiteHiddenHUD;
    public int m_unlockMsgCount;

    /// <summary>What the HUD has shown, as the lines printed.</summary>
    public readonly List<string> Shown = new List<string>();

    /// <summary>The game's message log.</summary>
    public readonly List<string> MessageLog = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null,
        bool showDespiteHiddenHUD = false, bool log = true)
    {
        m_showDespiteHiddenHUD = showDespiteHiddenHUD;
        if (log && (!Hud.IsUserHidden() || showDespiteHiddenHUD) &&
            (type == MessageType.Center || type == MessageType.TopLeft))
        {
            AddLog(Localization.instance.Localize(text));
        }
        Show($"HUD {type}: {text}" + (amount != 0 ? $" x{amount}" : ""));
    }

    public void QueueUnlockMsg(Sprite icon, string topic, string description)
    {
        Show($"HUD Unlock: {topic}: {description}");
        AddLog(topic + ": " + description);
        m_unlockMsgCount++;
    }

    public void AddLog(string text)
    {
        MessageLog.Add(text);
        System.Console.WriteLine("Log: " + text);
    }

    private void Show(string line)
    {
        Shown.Add(line);
        System.Console.WriteLine(line);
    }
}

public class Hud
{
    /// <summary>Whether the player has hidden the HUD.</summary>
    public static bool UserHidden;

    public static bool IsUserHidden() => UserHidden;
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    /// <summary>No table of the game's words: the text is read as it is.</summary>
    public string Localize(string text) => text;
}

public class Chat : MonoBehaviour
{
    /// <summary>Seconds of unscaled time that the window stays shown after a message or after the input closes.</summary>
    private const float ShowTime = 5f;

    public static Chat instance;

    public Component m_chatWindow;
    public Component m_input;

    public readonly List<string> Messages = new List<string>();

    private float m_hideTime;

    private void Awake()
    {
        instance = this;
        m_chatWindow = new GameObject("ChatWindow").AddComponent<Component>();
        m_input = new GameObject("ChatInput").AddComponent<Component>();
        m_chatWindow.gameObject.SetActive(false);
        m_input.gameObject.SetActive(false);
    }

    /// <summary>An incoming message: kept, and the window shown for a while.</summary>
    public void AddString(string text)
    {
        Messages.Add(text);
        System.Console.WriteLine("Chat: " + text);
        m_hideTime = Time.unscaledTime + ShowTime;
    }

    public bool HasFocus() => m_input.gameObject.activeSelf;

    public void Hide()
    {
        m_hideTime = 0f;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            m_input.gameObject.SetActive(!m_input.gameObject.activeSelf);
            m_hideTime = Time.unscaledTime + ShowTime;
        }
        m_chatWindow.gameObject.SetActive(HasFocus() || Time.unscaledTime < m_hideTime);
    }
}

/// <summary>The game's console; Visible stands for it being open.</summary>
public class Console
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

/// <summary>The game's text dialog; Visible stands for it being open.</summary>
public class TextInput
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class Minimap
{
    /// <summary>Whether the map's pin text field is open.</summary>
    public static bool TextInputOpen;

    public static bool InTextInput() => TextInputOpen;
}
