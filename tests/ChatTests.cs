/*
 * Checks the chat window against the plugin's chat setting. With the default config, an incoming
 * line is kept in Messages but leaves the window closed, while the player's Return still opens it
 * and lets it linger. With Disable Automatic Chat Popup set to false, a message opens it.
 */
using Xunit;

public class ChatTests : GameTest
{
    private static bool WindowShown => Chat.instance.m_chatWindow.gameObject.activeSelf;

    [Fact]
    public void Chat_stays_closed_for_messages_and_open_while_the_player_uses_it()
    {
        Load();

        Host.Handle("chat hello");
        Assert.False(WindowShown);
        Assert.Equal(new[] { "hello" }, Chat.instance.Messages);

        Host.Handle("key Return");
        Host.Handle("wait 1");
        Assert.True(WindowShown);
        // The second Return closes the input and sets the game's hide time to now plus 5 s, so the
        // window is still up after about 2 s and gone after 10 more.
        Host.Handle("key Return");
        Host.Handle("wait 2");
        Assert.True(WindowShown);
        Host.Handle("wait 10");
        Assert.False(WindowShown);

        Host.Handle("chat again");
        Assert.False(WindowShown);
    }

    [Fact]
    public void Chat_pops_up_when_the_setting_is_off()
    {
        Load("[Chat]", "Disable Automatic Chat Popup = false");

        Host.Handle("chat hello");

        Assert.True(WindowShown);
    }
}
