using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.ElementInfo;
using Bentley.Internal.MicroStation;
using Bentley.MicroStation.WinForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host program with the sample design file once; each test gets its own settings folder and
/// an empty selection, and leaves no dialog behind.
/// </summary>
public abstract class HostTest : IDisposable
{
    static HostTest()
    {
        HostProgram.Start("sample.design", "ElementInfo");
        MainForm = HostProgram.CreateMainForm();
        MainForm.Show();
    }

    protected static Form MainForm { get; }

    protected HostTest()
    {
        Environment.SetEnvironmentVariable("MS_ELEMENTINFO_PROVIDERS", null);
        Environment.SetEnvironmentVariable("MS_USERPREF", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        Select();
    }

    public void Dispose() => ElementInfoDialog.Get().Dispose();

    /// <summary>Sets the host's selection set to these element ids.</summary>
    protected static void Select(params long[] idsIn)
    {
        DesignFile.Current.SelectionSet.Clear();
        DesignFile.Current.SelectionSet.AddRange(DesignFile.Current.FindElements(idsIn));
    }

    protected static Form Panel => (Form)FormManager.Instance.GetForm(ElementInfoDialog.Get().FormName)?.WinformsControl;

    protected static TreeView Tree => Panel.Controls.OfType<TreeView>().Single();

    protected static string[] Texts(TreeNodeCollection nodesIn) => nodesIn.Cast<TreeNode>().Select(node => node.Text).ToArray();

    /// <summary>Runs the action inside the modal loop, once a form of that type is open.</summary>
    protected static void WhenOpen<T>(Action<T> actionIn) where T : Form
    {
        EventHandler handler = null;
        handler = (sender, args) =>
        {
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (null != form)
            {
                Application.Idle -= handler;
                actionIn(form);
            }
        };
        Application.Idle += handler;
    }
}
