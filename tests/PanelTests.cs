/*
 * Drives the element info panel through its key-ins, tool buttons and host events, and reads the
 * tree back. Roots gives the provider nodes and Shown the element nodes under all of them.
 * DoorsProviderLoader adds a second provider over the Doors named group. HostTest clears its
 * environment variable before each test, so a test that wants Doors calls Load before its first
 * key-in that makes the dialog. Each test starts with an empty selection.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.DesignExplorer;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.ElementInfo;
using Bentley.Internal.MicroStation;
using Bentley.MicroStation.WinForms;
using Bentley.Windowing;
using Xunit;
using FeatureSettings = Bentley.PowerPlatform.FeatureAspects.Properties.ElementInfo;

/// <summary>An extension provider, created when the dialog is first made while MS_ELEMENTINFO_PROVIDERS names this assembly.</summary>
[InstanceOnLoad]
public class DoorsProviderLoader
{
    /// <summary>
    /// The provider is added as soon as this object is made, after the providers the dialog already
    /// holds, so it comes after Selection.
    /// </summary>
    public DoorsProviderLoader()
    {
        ElementInfoDialog.Get().ProviderManager.AddProvider(new NamedGroupSelectionProvider(ElementInfo.Get(), "Doors", null, "Doors"));
    }

    /// <summary>
    /// Only sets the variable, to the file path of the assembly that holds this class; nothing is
    /// loaded until the dialog is made.
    /// </summary>
    public static void Load() =>
        System.Environment.SetEnvironmentVariable("MS_ELEMENTINFO_PROVIDERS", typeof(DoorsProviderLoader).Assembly.Location);
}

public class PanelTests : HostTest
{
    private static string[] Roots => Texts(Tree.Nodes);
    /// <summary>
    /// Flattens the second level of every root, so one list covers every provider.
    /// </summary>
    private static string[] Shown => Tree.Nodes.Cast<TreeNode>().SelectMany(root => Texts(root.Nodes)).ToArray();

    [Fact]
    public void DialogOpenDocksAsTheSettingSaysAndRefreshesAnOpenPanel()
    {
        FeatureSettings.DialogDock = DockLocation.Left;
        // The finally puts the dock back on the right even if the assertion fails, so later tests
        // start from the right-hand dock.
        try
        {
            Keyins.DialogOpen("");
            // Docked on the left, the panel's right edge meets the main form's left edge.
            Assert.Equal(MainForm.Left, Panel.Right);
        }
        finally
        {
            FeatureSettings.DialogDock = DockLocation.Right;
        }

        Select(105);
        // Init on a panel that is already open rebuilds it from the new selection, 105.
        Keyins.DialogInit("");
        Assert.Equal(new[] { "Shape Slab (105)" }, Shown);
    }

    [Fact]
    public void DialogToggleOpensClosesAndRestores()
    {
        Keyins.DialogToggle("");
        Assert.True(ElementInfoDialog.Get().IsDisplayed());

        // WindowContent is reached through the Adapter that backs the panel. A toggle while it is
        // minimized restores the panel and leaves it open.
        WindowContent content = ((Adapter)Panel).WindowContent;
        content.Minimized = true;
        Keyins.DialogToggle("");
        Assert.False(content.Minimized);

        // A third toggle, with the panel shown, closes the dialog.
        Keyins.DialogToggle("");
        Assert.False(ElementInfoDialog.IsDialogCreated());

        // A form that the host keeps registered after its docked window closed is built again.
        ElementInfoDialog eid = ElementInfoDialog.Get();
        FormManager.Instance.CreateForm(eid.FormName, new TopLevelFormCreator(eid), "");
        Select(105);
        Keyins.DialogToggle("");
        Assert.Equal(new[] { "Shape Slab (105)" }, Shown);
        Panel.Dispose();
    }

    [Fact]
    public void DialogCloseSavesSettingsThatTheNextOpenReadsBack()
    {
        Keyins.DialogOpen("");
        // The organize choice made here must still be in force after the close and the new open
        // below.
        Keyins.OrganizeByLevel("");
        Keyins.DialogClose("");
        Assert.False(ElementInfoDialog.IsDialogCreated());

        Keyins.DialogOpen("");
        Assert.Equal(DgnProvider.PROPERTY_LEVEL, ElementInfoDialog.Get().OrganizeBy);
    }

    [Fact]
    public void OrganizeGroupsLevelsBySequenceAndTypesByValue()
    {
        Select(101, 103, 104);
        Keyins.DialogOpen("");

        Keyins.OrganizeByLevel("");
        // Levels come out in number order, 1, 2, 10, and not in text order, which would give 1,
        // 10, 2.
        Assert.Equal(new[] { "1", "2", "10" }, Texts(Tree.Nodes[0].Nodes));

        Keyins.OrganizeByType("");
        // Types are sorted by name, so Line is at index 1 and holds 101.
        Assert.Equal(new[] { "Arc", "Line", "Text" }, Texts(Tree.Nodes[0].Nodes));
        Assert.Equal(new[] { "Line Wall-A (101)" }, Texts(Tree.Nodes[0].Nodes[1].Nodes));
    }

    [Fact]
    public void BrowseShowsOnlyTheNamedProviderAndBrowseAllShowsAll()
    {
        DoorsProviderLoader.Load();
        Keyins.BrowseAll("");
        Assert.Equal(new[] { "Selection", "Doors" }, Roots);

        Keyins.Browse("Doors");
        Assert.Equal(new[] { "Doors" }, Roots);

        // An empty name changes nothing: Doors stays the only root and the default selection
        // provider stays disabled.
        Keyins.Browse("");
        Assert.Equal(new[] { "Doors" }, Roots);
        Assert.False(ElementInfoDialog.Get().DefaultSelectionProvider.IsEnabled);
    }

    [Fact]
    public void BrowseSelectionStartsTheDefaultCommandAndGoesBackToTheSelection()
    {
        // The panel is first moved to a named group so that BrowseSelection has something to go
        // back from.
        Keyins.ByNamedGroup("Doors");
        Session.Instance.SetCurrentCommandName("Place Line");

        Keyins.BrowseSelection("");

        ElementInfoDialog eid = ElementInfoDialog.Get();
        Assert.Equal("Element Selection", Session.Instance.CurrentCommandName);
        Assert.Same(eid.DefaultSelectionProvider, eid.CurrentSelectionProvider);
        Assert.Equal(new[] { "Selection" }, Roots);
    }

    [Fact]
    public void ByElementIdShowsThoseElementsAndSkipsAClosedPanelOnRequest()
    {
        // With the flag and no panel, nothing is opened. The lower-case flag below is still
        // recognised, and the ids after it are shown.
        Keyins.ByElementId("SkipIfNotOpen 101");
        Assert.False(ElementInfoDialog.IsDialogCreated());

        Keyins.ByElementId("102 104");
        Assert.Equal(new[] { "Line Wall-B (102)", "Text Label-1 (104)" }, Shown);

        Keyins.ByElementId("skipifnotopen 101");
        Assert.Equal(new[] { "Line Wall-A (101)" }, Shown);
    }

    [Fact]
    public void ByNamedGroupAndBySavedViewShowTheirElements()
    {
        Keyins.ByNamedGroup("Doors");
        Assert.Equal(new[] { "Arc Door-1 (103)", "Shape Slab (105)" }, Shown);

        Keyins.BySavedView("Front");
        Assert.Equal(new[] { "Line Wall-A (101)", "Arc Door-1 (103)", "Text Label-1 (104)" }, Shown);
    }

    [Fact]
    public void BySelectedNodesShowsTheNavigatorSelectionAndOnlyFocusesOnARepeat()
    {
        // Synch does not open a closed panel.
        Keyins.SynchBySelectedNodes("Navigator");
        Assert.False(ElementInfoDialog.IsDialogCreated());

        Select(102);
        Keyins.BySelectedNodes("Navigator");
        Assert.Equal(new[] { "Line Wall-B (102)" }, Shown);

        Select(104);
        // A second BySelectedNodes with the same name, a Synch and an unknown name all leave the
        // tree at 102, even though 104 is now selected.
        Keyins.BySelectedNodes("Navigator");
        Keyins.SynchBySelectedNodes("Navigator");
        Keyins.BySelectedNodes("Nowhere");
        Assert.Equal(new[] { "Line Wall-B (102)" }, Shown);
    }

    [Fact]
    public void ResetToSelectionToolStartsTheDefaultCommand()
    {
        Session.Instance.SetCurrentCommandName("Place Line");
        Keyins.ResetToSelectionTool();
        Assert.Equal("Element Selection", Session.Instance.CurrentCommandName);
    }

    [Fact]
    public void SelectingInTheHostUpdatesTheDisplayedPanel()
    {
        Keyins.DialogOpen("");
        ListBox list = MainForm.Controls.OfType<ListBox>().Single();
        list.ClearSelected();
        // The test expects index 2 of the host list to make 103 the only selected element, and the
        // open panel to follow.
        list.SetSelected(2, true);

        Assert.Equal(new[] { "Arc Door-1 (103)" }, Shown);
    }

    [Fact]
    public void ClosingTheDesignFileClearsThePropertyGrid()
    {
        Select(101);
        Keyins.DialogOpen("");
        // Selecting an element node fills the property grid, which the test checks before the file
        // is closed.
        Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
        Control grid = ElementInfoDialog.Get().PropertyGrid.WinformsControl;
        Assert.NotEmpty(grid.Controls);

        Form host = HostProgram.CreateMainForm();
        // A second main form is shown and closed while HostForm points at the first. The grid must
        // be empty afterwards.
        WindowManager.HostForm = MainForm;
        host.Show();
        host.Close();

        Assert.Empty(grid.Controls);
    }

    [Fact]
    public void ToolButtonsToggleTheirProviderAndOpenTheSettings()
    {
        DoorsProviderLoader.Load();
        Keyins.DialogOpen("");
        ElementInfoDialog eid = ElementInfoDialog.Get();
        // OnMouseUp is protected, so it is called through reflection to stand in for a click.
        MethodInfo mouseUp = typeof(ToolStripItem).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
        MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);

        mouseUp.Invoke(eid.ToolButtons.First(button => "Doors" == button.Text), new object[] { click });
        Assert.Equal(new[] { "Selection", "Doors" }, Roots);

        // The settings dialog opens modally, so the handler that closes it is queued before the
        // click that opens it.
        WhenOpen<ElementInfoDialogPropDlg>(dialog => dialog.Close());
        mouseUp.Invoke(eid.ToolButtons.First(button => "DIALOG PROPERTIES".Equals(button.Tag)), new object[] { click });
        Assert.Null(Application.OpenForms.OfType<ElementInfoDialogPropDlg>().FirstOrDefault());
    }

    [Fact]
    public void AtLeastOneProviderStaysEnabledAndVisible()
    {
        DoorsProviderLoader.Load();
        Keyins.DialogOpen("");
        ElementInfoDialog eid = ElementInfoDialog.Get();
        IProvider doors = eid.ProviderManager.GetProviderByName("Doors");

        // With every provider disabled and the default one hidden, Init turns the default provider
        // back on and shows it.
        eid.DisableAllProviders();
        eid.DefaultSelectionProvider.Visible = false;
        Keyins.DialogInit("");
        Assert.True(eid.DefaultSelectionProvider.IsEnabled && eid.DefaultSelectionProvider.Visible);

        doors.Enable();
        // When Doors is enabled but hidden, Init shows Doors and leaves the default provider
        // hidden.
        doors.Visible = false;
        eid.DefaultSelectionProvider.Visible = false;
        Keyins.DialogInit("");
        Assert.True(doors.Visible);
        Assert.False(eid.DefaultSelectionProvider.Visible);
    }

    /// <summary>
    /// Records whether Dispose was called, so the test can see that the dialog did not dispose it.
    /// </summary>
    private class CallerProvider : SelectionProvider, System.IDisposable
    {
        public bool Disposed;
        public CallerProvider() : base(ElementInfo.Get(), "Caller", null) { }
        public void Dispose() => Disposed = true;
    }

    [Fact]
    public void ADefaultSelectionProviderSetByTheCallerIsNotDisposed()
    {
        CallerProvider first = new CallerProvider();
        ElementInfoDialog.Get().DefaultSelectionProvider = first;
        // The first provider is replaced before the dialog is disposed, and it must not be
        // disposed then either; the second one is not checked.
        ElementInfoDialog.Get().DefaultSelectionProvider = new CallerProvider();
        ElementInfoDialog.Get().Dispose();
        Assert.False(first.Disposed);
    }

    [Fact]
    public void CurrentSelectionProviderSwapsProvidersInTheManager()
    {
        ElementInfoDialog eid = ElementInfoDialog.Get();
        IProvider selection = eid.DefaultSelectionProvider;
        IProvider group = new NamedGroupSelectionProvider(ElementInfo.Get(), "Named Groups", null, "Doors");

        // Setting the current provider disables the old one and enables the new one. The new one
        // replaces the old one as the only provider in the manager.
        eid.CurrentSelectionProvider = group;
        Assert.False(selection.IsEnabled);
        Assert.True(group.IsEnabled);
        Assert.Same(group, eid.ProviderManager.GetProvider(0));
        Assert.Equal(1, eid.ProviderManager.GetProviderCount());

        // Setting the same provider again does not add it twice.
        eid.CurrentSelectionProvider = group;
        Assert.Equal(1, eid.ProviderManager.GetProviderCount());

        // Null removes the provider and disables it, which leaves the manager empty.
        eid.CurrentSelectionProvider = null;
        Assert.Equal(0, eid.ProviderManager.GetProviderCount());
        Assert.False(group.IsEnabled);
    }
}
