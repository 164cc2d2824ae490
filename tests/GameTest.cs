using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Xunit;

// The plugin's instance and Harmony's patches are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plugin as the example does, in a config folder of the test's own, and unloads it after.</summary>
public abstract class GameTest : IDisposable
{
    protected const string Id = "com.obdeza.NoMessageHudToggle";

    protected static readonly MethodInfo ShowMessage = AccessTools.Method(typeof(MessageHud), "ShowMessage");
    protected static readonly MethodInfo QueueUnlockMsg = AccessTools.Method(typeof(MessageHud), "QueueUnlockMsg");
    protected static readonly MethodInfo ChatUpdate = AccessTools.Method(typeof(Chat), "Update");

    protected readonly string ConfigFile;

    protected GameTest()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "NoMessageHudToggle.Tests", Guid.NewGuid().ToString());
        ConfigFile = Path.Combine(Paths.ConfigPath, Id + ".cfg");
    }

    protected static MessageHud Hud => MessageHud.instance;

    /// <summary>Writes the given lines as the config file, if any, then loads the plugin.</summary>
    protected void Load(params string[] configLines)
    {
        if (configLines.Length > 0)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllLines(ConfigFile, configLines);
        }
        Host.Load();
    }

    /// <summary>None of the three patched methods holds a patch of the plugin's id.</summary>
    protected static void AssertNoPatchOfThePlugin()
    {
        Assert.All(
            new[] { ShowMessage, QueueUnlockMsg, ChatUpdate },
            method => Assert.DoesNotContain(
                Id, (IEnumerable<string>)Harmony.GetPatchInfo(method)?.Owners ?? Array.Empty<string>()));
    }

    public void Dispose()
    {
        Host.Unload();
        global::Hud.UserHidden = false;
        Console.Visible = false;
        TextInput.Visible = false;
        Minimap.TextInputOpen = false;
        Directory.Delete(Paths.ConfigPath, true);
    }
}
