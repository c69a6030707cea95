/*
 * Sends typed text through HostProgram.Keyin, which reports whether the text matched a key-in.
 * Opening by text shows the current selection, the longer match "browse selection" wins over
 * Browse with an argument, and an unknown word is refused.
 */
using Bentley.ElementInfo;
using Bentley.Internal.MicroStation;
using Xunit;

public class KeyinTableTests : HostTest
{
    [Fact]
    public void TypedKeyinReachesItsHandlerThroughTheTable()
    {
        Select(102, 104);
        Assert.True(HostProgram.Keyin("element info dialog open"));

        Assert.True(ElementInfoDialog.Get().IsDisplayed());
        Assert.Equal(new[] { "Line Wall-B (102)", "Text Label-1 (104)" }, Texts(Tree.Nodes[0].Nodes));
    }

    [Fact]
    public void LongestRunOfWordsWinsAndUnknownKeyinsAreRefused()
    {
        // "browse selection" is its own key-in, which starts the default command, not Browse("selection")
        Session.Instance.SetCurrentCommandName("Place Line");
        Assert.True(HostProgram.Keyin("Element Info Browse Selection"));
        Assert.Equal("Element Selection", Session.Instance.CurrentCommandName);

        Assert.False(HostProgram.Keyin("element info nonsense"));
    }
}
