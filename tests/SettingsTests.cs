/*
 * Tests the settings dialog that the DialogProperties key-in opens. The dialog is modal, so each
 * test queues its steps with WhenOpen before sending the key-in. Find searches at any depth and
 * needs exactly one control with the name. The last test drives the property enabler directly,
 * with no dialog open.
 */
using System.Linq;
using System.Windows.Forms;
using Bentley.DesignExplorer;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.ECObjects.Instance;
using Bentley.ElementInfo;
using Bentley.Internal.MicroStation;
using Bentley.UI.Controls.WinForms.GroupPanel;
using Xunit;

public class SettingsTests : HostTest
{
    private static T Find<T>(Control parentIn, string nameIn) where T : Control => (T)parentIn.Controls.Find(nameIn, true).Single();

    [Fact]
    public void OkKeepsTheChangesAndRegroupsTheDisplayedPanel()
    {
        Select(101, 103);
        Keyins.DialogOpen("");
        // Undo marks are cleared so the check at the end shows that OK added none.
        Session.Instance.UndoMarks.Clear();
        int okTop = 0, collapsedOkTop = 0;

        WhenOpen<ElementInfoDialogPropDlg>(dialog =>
        {
            okTop = dialog.Controls["okButton"].Top;
            ((GroupPanelContainer)dialog.PropertyGrid.WinformsControl).GroupPanels.First().Expanded = false;
            // Collapsing the first group panel must move the OK button up, so the layout follows
            // the grid's height.
            collapsedOkTop = dialog.Controls["okButton"].Top;
            // Index 2 is expected to group by level, as the roots 1 and 2 for elements 101 and 103
            // show.
            Find<ComboBox>(dialog, "OrganizeBy").SelectedIndex = 2;
            ((Button)dialog.Controls["okButton"]).PerformClick();
        });
        Keyins.DialogProperties("");

        Assert.True(collapsedOkTop < okTop);
        Assert.Equal(new[] { "1", "2" }, Texts(Tree.Nodes[0].Nodes));
        Assert.Empty(Session.Instance.UndoMarks);
    }

    [Fact]
    public void CancelPutsBackTheOrganizeSettingAndTheProviders()
    {
        DoorsProviderLoader.Load();
        Keyins.DialogOpen("");
        Keyins.OrganizeByLevel("");
        ElementInfoDialog eid = ElementInfoDialog.Get();

        WhenOpen<ElementInfoDialogPropDlg>(dialog =>
        {
            // Both the organize choice and the Selection choice are changed before Cancel, and
            // both must come back.
            Find<ComboBox>(dialog, "OrganizeBy").SelectedIndex = 3;
            Find<ComboBox>(dialog, "Selection").SelectedIndex = 1;
            ((Button)dialog.Controls["cancelButton"]).PerformClick();
        });
        Keyins.DialogProperties("");

        Assert.Equal(DgnProvider.PROPERTY_LEVEL, eid.OrganizeBy);
        Assert.True(eid.DefaultSelectionProvider.IsEnabled);
    }

    [Fact]
    public void ElementEditLeavesOneUndoMarkUnderTheLocalizedName()
    {
        Select(102);
        Keyins.DialogOpen("");
        Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
        Session.Instance.UndoMarks.Clear();

        // Setting the weight in the grid writes 4 to element 102 at once and leaves one undo mark
        // and no current command.
        Find<NumericUpDown>(ElementInfoDialog.Get().PropertyGrid.WinformsControl, "Weight").Value = 4;

        Assert.Equal(4, DesignFile.Current.FindElement(102)["Weight"]);
        Assert.Equal(new[] { "Element Property Change" }, Session.Instance.UndoMarks);
        Assert.Null(Session.Instance.CurrentCommandName);
    }

    [Fact]
    public void EnablerReadsUnknownOrganizeAsTypeIgnoresUnknownValuesAndHidesDisabledProviders()
    {
        DoorsProviderLoader.Load();
        ElementInfoDialog eid = ElementInfoDialog.Get();
        IECInstance settings = new ElementInfoDialogPropertyEnabler().ElementInfoDialogPropertiesClass.CreateInstance(eid);
        IECPropertyValue organize = settings.Values.Single(value => "OrganizeBy" == value.Property.Name);
        IECPropertyValue browseSelection = settings.Values.Single(value => "Browse" == value.Property.Name).Children[0];

        // An unknown organize name reads back as index 0.
        eid.ApplyOrganizeBy("Nonsense", NavigatorOrganizeStyle.ByProperty);
        Assert.Equal(0, organize.Value);

        eid.ApplyOrganizeBy(DgnProvider.PROPERTY_COLOR);
        // An out-of-range index is ignored and keeps Color.
        organize.Value = 99;
        Assert.Equal(DgnProvider.PROPERTY_COLOR, eid.OrganizeBy);

        // The first child of Browse is the Selection entry; false both disables and hides the
        // default provider.
        browseSelection.Value = false;
        Assert.False(eid.DefaultSelectionProvider.IsEnabled);
        Assert.False(eid.DefaultSelectionProvider.Visible);
    }
}
