/*
 * Covers the F8 hotkey, live reloading of an edited config and unloading. Each test reads the
 * file's write time or the HUD's Shown list to prove two things: a toggle or reload leaves the
 * file unwritten, and Unload takes every patch away.
 */
using System;
using System.IO;
using Xunit;

public class HotkeyReloadUnloadTests : GameTest
{
    [Fact]
    public void F8_toggles_the_plugin_without_writing_the_config()
    {
        Load();
        // The write time from Load is the baseline; an equal time after both toggles shows that F8
        // changed nothing on disk.
        DateTime written = File.GetLastWriteTimeUtc(ConfigFile);

        Host.Handle("key F8");
        Host.Handle("message Center $msg_resting");
        Assert.Single(Hud.Shown);
        Host.Handle("key F8");
        Host.Handle("message Center $msg_resting");
        Assert.Single(Hud.Shown);

        Assert.Contains("Enabled = true", File.ReadAllLines(ConfigFile));
        Assert.Equal(written, File.GetLastWriteTimeUtc(ConfigFile));
    }

    [Fact]
    public void F8_is_ignored_while_the_player_types()
    {
        Load();

        // Each entry puts the player into one typing state and takes them out again; for chat, the
        // first Return opens the input and the second closes it.
        foreach (Action<bool> typing in new Action<bool>[]
        {
            on => Console.Visible = on, on => TextInput.Visible = on, on => Minimap.TextInputOpen = on,
            on => Host.Handle("key Return")
        })
        {
            typing(true);
            Host.Handle("key F8");
            typing(false);
            Host.Handle("message Center $msg_resting");
            // A press that slipped through would disable the plugin, and $msg_resting would then
            // be shown; Shown must stay empty after every state.
            Assert.Empty(Hud.Shown);
        }
    }

    [Fact]
    public void An_edited_config_is_reloaded_during_play_without_writing_it()
    {
        Load();
        File.WriteAllText(ConfigFile,
            File.ReadAllText(ConfigFile).Replace("Hide Center Messages = true", "Hide Center Messages = false"));
        DateTime edited = File.GetLastWriteTimeUtc(ConfigFile);

        // The test expects the edit to take effect within one second of frames, with no call from
        // the host.
        Host.Handle("wait 1");
        Host.Handle("message Center $msg_resting");

        Assert.Equal(new[] { "HUD Center: $msg_resting" }, Hud.Shown);
        Assert.Equal(edited, File.GetLastWriteTimeUtc(ConfigFile));
    }

    [Fact]
    public void Unloading_removes_every_patch()
    {
        Load();

        Host.Unload();
        Host.Handle("message Center $msg_resting");

        AssertNoPatchOfThePlugin();
        // Without patches the game's own ShowMessage prints the Center message that the defaults
        // would hide.
        Assert.Equal(new[] { "HUD Center: $msg_resting" }, Hud.Shown);
    }
}
