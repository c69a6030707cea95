// Stand-in for the CAD host's form management and docking: forms are plain Windows Forms, and a docked
// panel is placed at the left or right edge of the host window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Bentley.MicroStation;
using Bentley.Windowing;

namespace Bentley.MicroStation.WinForms
{
    public interface ITopLevelFormCreator
    {
        Form CreateTopLevelForm(GuiForm guiFormIn);
        ToolBar GetToolBarForTopLevelForm(GuiForm guiFormIn);
        MainMenu GetMainMenuForTopLevelForm(GuiForm guiFormIn);
    }

    public class GuiForm
    {
        public GuiForm(string nameIn) { Name = nameIn; }

        public string Name { get; }
        public Control WinformsControl { get; internal set; }

        public void Show() => WinformsControl.Show();
        public void DoLayout() => WinformsControl.PerformLayout();
    }

    /// <summary>Keeps the host's forms by name, and forgets a form once it is disposed.</summary>
    public class FormManager
    {
        private Dictionary<string, GuiForm> m_forms = new Dictionary<string, GuiForm>();

        public static FormManager Instance { get; } = new FormManager();

        public GuiForm GetForm(string nameIn) => m_forms.TryGetValue(nameIn, out GuiForm form) ? form : null;

        public GuiForm CreateForm(string nameIn, ITopLevelFormCreator creatorIn, string optionsIn)
        {
            GuiForm form = new GuiForm(nameIn);
            form.WinformsControl = creatorIn.CreateTopLevelForm(form);
            form.WinformsControl.Disposed += (sender, args) => m_forms.Remove(nameIn);
            m_forms[nameIn] = form;
            return form;
        }
    }

    /// <summary>A host form: a plain Form with the host's settings kept as properties.</summary>
    public class Adapter : Form
    {
        public bool AutoOpen { get; set; }
        public string AutoOpenKeyin { get; set; }
        public bool NETDockable { get; set; }
        public string IconName { get; set; }
        public new bool Modal { get; set; }
        /// <summary>The docked window of this form, once it is docked.</summary>
        public WindowContent WindowContent { get; internal set; }

        public void AttachAsTopLevelForm(AddIn addInIn, bool topLevelIn, string nameIn)
        {
            ShowInTaskbar = false;
        }

        public void SetHelpInfo(string helpNamespaceIn, string helpTagIn)
        {
            HelpButton = !string.IsNullOrEmpty(helpTagIn);
        }

        public void Restore()
        {
            WindowState = FormWindowState.Normal;
            if (null != WindowContent)
                WindowContent.Minimized = false;
        }
    }
}

namespace Bentley.Windowing
{
    public enum DockLocation { Left, Right }

    /// <summary>The docked window of a form. The plain host has no tabs and no auto-hide.</summary>
    public class WindowContent
    {
        private Form m_form;
        private bool m_closed;

        /// <summary>Minimized follows the form's window state, and the docking state of a panel.</summary>
        public WindowContent(Form formIn)
        {
            m_form = formIn;
            m_form.Resize += (sender, args) => Minimized = FormWindowState.Minimized == m_form.WindowState;
        }

        public bool Minimized { get; set; }
        public bool Active => Form.ActiveForm == m_form;
        public bool Tabbed { get; set; }
        public bool AutoHideCollapsed { get; set; }
        public bool AutoHideExpanded { get; set; }
        public bool CanDockHorizontally { get; set; } = true;
        public Icon Icon { get; set; }
        public string IconName { get; set; }

        public void Focus() => m_form.Activate();

        public void AutoHideExpand()
        {
            AutoHideCollapsed = false;
            AutoHideExpanded = true;
        }

        public void AutoHideCollapse()
        {
            AutoHideExpanded = false;
            AutoHideCollapsed = true;
        }

        /// <summary>Closes the form once.</summary>
        public void Close()
        {
            if (!m_closed)
            {
                m_closed = true;
                m_form.Close();
            }
        }
    }

    public class WindowManager
    {
        private static WindowManager s_windowManager = new WindowManager();

        /// <summary>The host's main window, beside which panels dock; the screen when there is none.</summary>
        public static Form HostForm { get; set; }

        public static WindowManager GetForMicroStation() => s_windowManager;

        public WindowContent DockPanel(Control controlIn, string titleIn, string nameIn, DockLocation locationIn,
            Size minimumSizeIn, Size preferredSizeIn)
        {
            Form form = (Form)controlIn;
            Rectangle host = null != HostForm ? HostForm.Bounds : Screen.PrimaryScreen.WorkingArea;
            form.Text = titleIn;
            form.MinimumSize = minimumSizeIn;
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(DockLocation.Left == locationIn ? host.Left - form.Width : host.Right, host.Top,
                form.Width, host.Height);
            WindowContent content = new WindowContent(form);
            if (form is Bentley.MicroStation.WinForms.Adapter adapter)
                adapter.WindowContent = content;
            return content;
        }
    }
}

namespace Bentley.PowerPlatform.FeatureAspects.Properties
{
    /// <summary>The host's settings for this add-in; the dock side starts from the config variable ELEMENTINFO_DIALOGDOCK.</summary>
    public static class ElementInfo
    {
        public static DockLocation DialogDock { get; set; } =
            "Left".Equals(Bentley.Internal.MicroStation.Interop.MdlConfigVar.GetExpandedConfigVar("ELEMENTINFO_DIALOGDOCK"),
                StringComparison.OrdinalIgnoreCase) ? DockLocation.Left : DockLocation.Right;
    }
}

namespace Bentley.UI.Controls.WinForms
{
    public static class ControlUtilities
    {
        public static Size IntersectSizes(Size firstIn, Size secondIn, bool clipIn) =>
            new Size(Math.Min(firstIn.Width, secondIn.Width), Math.Min(firstIn.Height, secondIn.Height));
    }
}

namespace Bentley.UI.Controls.WinForms.GroupPanel
{
    public interface IResizableParent
    {
        bool AllowParentResize { get; }
        Size MaximumPossibleSize { get; }
        void OnParentResizeRequested(Size requestedClientSize);
    }

    /// <summary>A titled group of rows; a click on the title collapses or expands it. It opens expanded or not once created.</summary>
    public class GroupPanel : Panel
    {
        private const int RowHeight = 24;
        private Button m_title = new Button { Dock = DockStyle.Top, Height = RowHeight, TextAlign = ContentAlignment.MiddleLeft };
        private int m_rows;
        private bool m_expanded;

        public GroupPanel(string titleIn, bool expandedIn)
        {
            m_title.Text = titleIn;
            m_title.Click += (sender, args) => Expanded = !Expanded;
            m_expanded = expandedIn;
            Dock = DockStyle.Top;
            Height = RowHeight;
            Controls.Add(m_title);
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                m_expanded = value;
                Height = RowHeight * (value ? m_rows + 1 : 1);
                (Parent as GroupPanelContainer)?.RequestParentResize();
            }
        }

        public void AddRow(string labelIn, Control editorIn)
        {
            int top = RowHeight * ++m_rows;
            Controls.Add(new Label { Text = labelIn, Location = new Point(4, top + 4), Width = 120 });
            editorIn.Location = new Point(128, top);
            editorIn.Width = 120;
            Controls.Add(editorIn);
            if (Created)
                Expanded = m_expanded;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Expanded = m_expanded;
        }
    }

    /// <summary>Stacks group panels; asks a resizable parent for the room that they take.</summary>
    public class GroupPanelContainer : Panel
    {
        public GroupPanelContainer()
        {
            Size = new Size(262, 100);
            AutoScroll = true;
        }

        public IEnumerable<GroupPanel> GroupPanels => Controls.OfType<GroupPanel>().Reverse().ToList();

        public override Size GetPreferredSize(Size proposedSizeIn) =>
            new Size(Width, GroupPanels.Sum(group => group.Height));

        internal void RequestParentResize()
        {
            IResizableParent parent = Parent as IResizableParent;
            if (null != parent && parent.AllowParentResize)
                parent.OnParentResizeRequested(GetPreferredSize(Size.Empty));
        }
    }
}
