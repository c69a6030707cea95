/*
 * Selects 101 and 103, opens the dialog, and expects it created and displayed, with the enabled
 * default selection provider as the first provider and the first root listing both elements in
 * selection order.
 */
using System.Linq;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.ElementInfo;
using Xunit;

public class DialogTests : HostTest
{
    [Fact]
    public void DialogOpenShowsTheDockedPanelWithTheEnabledSelectionProvider()
    {
        Select(101, 103);
        Keyins.DialogOpen("");

        ElementInfoDialog eid = ElementInfoDialog.Get();
        Assert.True(ElementInfoDialog.IsDialogCreated());
        Assert.True(eid.IsDisplayed());
        Assert.IsType<SelectionProvider>(eid.ProviderManager.GetProvider(0));
        Assert.Same(eid.DefaultSelectionProvider, eid.ProviderManager.GetProvider(0));
        Assert.True(eid.DefaultSelectionProvider.IsEnabled);
        Assert.Equal(new[] { "Line Wall-A (101)", "Arc Door-1 (103)" }, Texts(Tree.Nodes[0].Nodes));
    }
}
