// Stand-in for the CAD host's explorer dialog, the base of the add-in's panel: a tree with one root per
// enabled and visible provider, its elements grouped by the organize setting; tool buttons; a property
// grid; and settings kept in a small file per form name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.UI;
using Bentley.Internal.MicroStation.Elements;
using Bentley.Internal.MicroStation.Interop;
using Bentley.MicroStation.WinForms;

namespace Bentley.DesignExplorer
{
    public class DesignExplorerDialog : IDisposable
    {
        public enum BrowseLayout { Tree, List }

        private GuiForm m_form;
        private TreeView m_tree;
        private ToolStrip m_toolStrip;
        private NavigatorPropertyGrid m_propertyGrid;

        public DesignExplorerDialog(string formNameIn)
        {
            FormName = formNameIn;
        }

        public string FormName { get; }
        public ProviderManager ProviderManager { get; } = new ProviderManager();
        public NavigatorPropertyGrid PropertyGrid => m_propertyGrid;
        public virtual ECPropertyPane PropertyPane => null;
        public string OrganizeBy { get; private set; }
        public NavigatorOrganizeStyle OrganizeStyle { get; private set; }
        public bool ShowPropertyGrid { get; set; } = true;
        public BrowseLayout DialogBrowseLayout { get; set; }

        /// <summary>The tool buttons: one a provider, with the provider as Tag, and the settings button.</summary>
        public IEnumerable<ToolStripButton> ToolButtons => null == m_toolStrip ? new ToolStripButton[0] : m_toolStrip.Items.OfType<ToolStripButton>().ToList();

        public void ApplyOrganizeBy(string propertyNameIn, NavigatorOrganizeStyle styleIn)
        {
            OrganizeBy = propertyNameIn;
            OrganizeStyle = styleIn;
        }

        public bool IsDisplayed() => null != m_form && null != m_form.WinformsControl && !m_form.WinformsControl.IsDisposed
            && m_form.WinformsControl.Visible;

        public void DisableAllProviders() => ForEachProvider(provider => provider.Disable());
        public void EnableAllProviders() => ForEachProvider(provider => provider.Enable());

        public void EnableProviderByName(string nameIn) => ProviderManager.GetProviderByName(nameIn)?.Enable();

        /// <summary>Adds the tree, the tool buttons and, when shown, the property grid to the form.</summary>
        public void AddControlsToForm(GuiForm formIn, ElementExplorer.ElementExplorer explorerIn)
        {
            Control parent = formIn.WinformsControl;
            if (m_form != formIn)
            {
                m_form = formIn;
                m_tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
                m_tree.AfterSelect += (sender, args) => ShowProperties(args.Node.Tag as Element);
                m_toolStrip = new ToolStrip { Dock = DockStyle.Top };
                m_propertyGrid = new NavigatorPropertyGrid(PropertyPane);
                m_propertyGrid.WinformsControl.Dock = DockStyle.Bottom;
                m_propertyGrid.WinformsControl.Height = 200;
                parent.Controls.Add(m_tree);
                parent.Controls.Add(m_propertyGrid.WinformsControl);
                parent.Controls.Add(m_toolStrip);
            }
            m_toolStrip.Items.Clear();
            ForEachProvider(provider => m_toolStrip.Items.Add(new ToolStripButton(provider.LocalizedName) { Tag = provider, Checked = provider.IsEnabled }));
            m_toolStrip.Items.Add(new ToolStripButton("Settings") { Tag = "DIALOG PROPERTIES" });
            m_propertyGrid.WinformsControl.Visible = ShowPropertyGrid;
        }

        /// <summary>Rebuilds the tree from the providers.</summary>
        public void Reload()
        {
            if (null == m_tree)
                return;
            m_tree.BeginUpdate();
            m_tree.Nodes.Clear();
            ForEachProvider(provider =>
            {
                if (provider.IsEnabled && provider.Visible)
                    m_tree.Nodes.Add(CreateRoot(provider));
            });
            m_tree.ExpandAll();
            m_tree.EndUpdate();
        }

        public void SaveSettingsToUserPref()
        {
            List<string> lines = new List<string> { "OrganizeBy=" + OrganizeBy, "OrganizeStyle=" + OrganizeStyle,
                "ShowPropertyGrid=" + ShowPropertyGrid, "BrowseLayout=" + DialogBrowseLayout };
            ForEachProvider(provider => lines.Add(string.Format("Provider.{0}={1},{2}", provider.Name, provider.IsEnabled, provider.Visible)));
            File.WriteAllLines(SettingsPath(), lines);
        }

        public void ReadSettingsFromUserPref()
        {
            string path = SettingsPath();
            if (!File.Exists(path))
                return;
            Dictionary<string, string> settings = File.ReadAllLines(path).Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => 2 == pair.Length).ToDictionary(pair => pair[0], pair => pair[1]);
            ApplyOrganizeBy("" == settings["OrganizeBy"] ? null : settings["OrganizeBy"],
                (NavigatorOrganizeStyle)Enum.Parse(typeof(NavigatorOrganizeStyle), settings["OrganizeStyle"]));
            ShowPropertyGrid = bool.Parse(settings["ShowPropertyGrid"]);
            DialogBrowseLayout = (BrowseLayout)Enum.Parse(typeof(BrowseLayout), settings["BrowseLayout"]);
            ForEachProvider(provider =>
            {
                if (settings.TryGetValue("Provider." + provider.Name, out string state))
                {
                    string[] flags = state.Split(',');
                    if (bool.Parse(flags[0]))
                        provider.Enable();
                    else
                        provider.Disable();
                    provider.Visible = bool.Parse(flags[1]);
                }
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                m_propertyGrid?.Dispose();
        }

        private void ForEachProvider(Action<IProvider> actionIn)
        {
            for (int i = 0; i < ProviderManager.GetProviderCount(); ++i)
                actionIn(ProviderManager.GetProvider(i));
        }

        private TreeNode CreateRoot(IProvider providerIn)
        {
            TreeNode root = new TreeNode(providerIn.LocalizedName) { Tag = providerIn };
            if (null == OrganizeBy)
            {
                root.Nodes.AddRange(providerIn.Elements.Select(CreateElementNode).ToArray());
                return root;
            }
            var groups = providerIn.Elements.GroupBy(element => Convert.ToString(element[OrganizeBy]));
            groups = NavigatorOrganizeStyle.BySequence == OrganizeStyle
                ? groups.OrderBy(group => long.TryParse(group.Key, out long number) ? number : long.MaxValue)
                : groups.OrderBy(group => group.Key, StringComparer.Ordinal);
            foreach (var group in groups)
                root.Nodes.Add(new TreeNode(group.Key, group.Select(CreateElementNode).ToArray()));
            return root;
        }

        private static TreeNode CreateElementNode(Element elementIn) => new TreeNode(elementIn.ToString()) { Tag = elementIn };

        private void ShowProperties(Element elementIn)
        {
            ECInstanceList list = new ECInstanceList();
            if (null != elementIn)
                list.Add(elementIn.CreateInstance());
            m_propertyGrid.InstanceListSet = new ECInstanceListSet { list };
            m_propertyGrid.Reload();
        }

        private string SettingsPath()
        {
            string folder = MdlConfigVar.GetExpandedConfigVar("MS_USERPREF");
            if ("" == folder)
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElementInfoHost");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, FormName + ".prefs");
        }
    }
}
