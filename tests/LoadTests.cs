/*
 * Checks what Load leaves behind: the default config written in full, and a patch owned by the
 * plugin's id on each of the three methods. With Enabled set to false it expects no patch at all.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

public class LoadTests : GameTest
{
    [Fact]
    public void Loading_writes_the_default_config_and_patches_the_three_methods()
    {
        Load();

        string[] lines = File.ReadAllLines(ConfigFile);
        // Only lines holding " = " are compared, in file order, so a missing, renamed, reordered
        // or changed setting fails the test.
        Assert.Equal(
            new[]
            {
                "Enabled = true", "Toggle Hotkey = F8", "Hide Item Pickup = true",
                "Hide Inventory Notifications = true", "Hide Skill Up = true", "Hide New Items = true",
                "Hide New Materials = true", "Hide New Recipes = true", "Hide New Stations = true",
                "Hide Station Level Up = true", "Hide Events = false", "Hide Center Messages = true",
                "Hide Other = false", "Disable Automatic Chat Popup = true"
            },
            lines.Where(line => line.Contains(" = ")));
        Assert.Contains(Harmony.GetPatchInfo(ShowMessage).Prefixes, patch => patch.owner == Id);
        Assert.Contains(Harmony.GetPatchInfo(QueueUnlockMsg).Prefixes, patch => patch.owner == Id);
        Assert.Contains(Harmony.GetPatchInfo(ChatUpdate).Postfixes, patch => patch.owner == Id);
    }

    [Fact]
    public void Loading_with_Enabled_false_puts_no_patches()
    {
        Load("[General]", "Enabled = false");

        AssertNoPatchOfThePlugin();
    }
}
