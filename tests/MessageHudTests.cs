/*
 * Checks which HUD and unlock messages the plugin hides under the default and edited settings,
 * with a message-type or topic tag as input and Shown as output. It also checks that the game's
 * logging, the unlock count and m_showDespiteHiddenHUD behave as without the plugin.
 */
using Xunit;

public class MessageHudTests : GameTest
{
    [Fact]
    public void Hidden_messages_are_still_logged_and_the_rest_are_shown()
    {
        Load();

        Host.Handle("message TopLeft $msg_added Wood");
        Host.Handle("message Center $msg_resting");
        Host.Handle("message Center $event_army");
        Host.Handle("message TopLeft Hello");
        Host.Handle("message TopLeft");

        // With the defaults, $msg_added and the Center $msg_resting are hidden, while $event_army
        // shows because Hide Events is false. The last line gives empty text, which counts as
        // Other and shows.
        Assert.Equal(new[] { "HUD Center: $event_army", "HUD TopLeft: Hello", "HUD TopLeft: " }, Hud.Shown);
        // Every one of the five is logged, hidden or not, the empty text included.
        Assert.Equal(new[] { "$msg_added Wood", "$msg_resting", "$event_army", "Hello", "" }, Hud.MessageLog);
    }

    [Fact]
    public void Event_text_wins_over_Center_and_Center_wins_over_the_substring_checks()
    {
        Load("[Messages]", "Hide Events = true", "Hide Center Messages = false");

        Host.Handle("message Center $event_army");
        Host.Handle("message Center $msg_added Wood");

        Assert.Equal(new[] { "HUD Center: $msg_added Wood" }, Hud.Shown);
    }

    [Fact]
    public void A_hidden_message_is_logged_only_by_the_games_rule()
    {
        Load();

        // The first call is not logged because log is false, yet the game's field is still set to
        // true. The second is dropped because the HUD is user-hidden and showDespiteHiddenHUD is
        // false.
        Hud.ShowMessage(MessageHud.MessageType.Center, "not logged", 0, null, true, false);
        Assert.True(Hud.m_showDespiteHiddenHUD);
        global::Hud.UserHidden = true;
        Hud.ShowMessage(MessageHud.MessageType.Center, "HUD hidden", 0, null, false, true);
        Assert.False(Hud.m_showDespiteHiddenHUD);
        // Logged because showDespiteHiddenHUD is true, although Hide Skill Up keeps it off the
        // HUD.
        Hud.ShowMessage(MessageHud.MessageType.TopLeft, "$msg_skillup Run", 0, null, true, true);

        Assert.Empty(Hud.Shown);
        Assert.Equal(new[] { "$msg_skillup Run" }, Hud.MessageLog);
    }

    [Fact]
    public void Hidden_unlocks_are_still_logged_and_counted_and_the_rest_are_shown()
    {
        Load();

        Host.Handle("unlock $msg_newrecipe Axe");
        Host.Handle("unlock $msg_found Stone");

        Assert.Equal(new[] { "HUD Unlock: $msg_found: Stone" }, Hud.Shown);
        Assert.Equal(new[] { "$msg_newrecipe: Axe", "$msg_found: Stone" }, Hud.MessageLog);
        // The count grows for the hidden unlock too.
        Assert.Equal(2, Hud.m_unlockMsgCount);
    }

    [Fact]
    public void A_dedicated_topic_wins_over_new_items_and_an_empty_topic_is_Other()
    {
        Load("[Messages]", "Hide Station Level Up = false", "Hide Other = true");

        // The station level topic shows because its own setting is false. $msg_newtrophy is hidden
        // under the default Hide New Items, and the empty topic is hidden by Hide Other.
        Hud.QueueUnlockMsg(null, "$msg_newstation_level", "Forge");
        Hud.QueueUnlockMsg(null, "$msg_newtrophy", "Troll");
        Hud.QueueUnlockMsg(null, "", "Nothing");

        Assert.Equal(new[] { "HUD Unlock: $msg_newstation_level: Forge" }, Hud.Shown);
    }
}
