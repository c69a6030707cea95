/*
 * Tests the quick info pop-up over the element under the cursor. OpenOverLabel fakes a snap hit on
 * 104, queues the action with WhenOpen and sends the key-in. The key-in returns once the pop-up is
 * closed, so every action given to it ends by closing the pop-up. After that the view function
 * must hold 0 and no pop-up may be visible.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.ElementInfo;
using Bentley.Internal.MicroStation;
using Bentley.Ustn;
using Xunit;

public class QuickInfoTests : HostTest
{
    /// <summary>Opens the pop-up over element 104, runs the action in it, and returns once it is closed.</summary>
    private static void OpenOverLabel(Action<QuickInfoDialog> actionIn)
    {
        DesignFile.Current.SnapHit = DesignFile.Current.FindElement(104);
        // Clearing first makes sure the single entry checked below was set during this pop-up.
        NativeMethods.ViewFunctions.Clear();
        WhenOpen(actionIn);
        HostProgram.Keyin("element info quickinfo");
        // The hit is cleared so that later tests see no element under the cursor.
        DesignFile.Current.SnapHit = null;
        Assert.Equal(0, NativeMethods.ViewFunctions.Values.Single());
        Assert.DoesNotContain(Application.OpenForms.OfType<QuickInfoDialog>(), form => form.Visible);
    }

    [Fact]
    public void QuickInfoShowsTheHitElementModallyAndNothingWithoutAHit()
    {
        // Without a snap hit no pop-up form is made at all, not even a hidden one.
        QuickInfoDialog.QuickInfoFromCursor("");
        Assert.Empty(Application.OpenForms.OfType<QuickInfoDialog>());

        string name = null;
        bool modal = false;
        OpenOverLabel(dialog =>
        {
            name = dialog.Controls.Find("Name", true).Single().Text;
            modal = ((Form)dialog).Modal;
            HostProgram.Keyin("element info quickinfo close");
        });
        Assert.Equal("Label-1", name);
        Assert.True(modal);
    }

    [Fact]
    public void EscapeAndDeactivationCloseThePopUp()
    {
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        MethodInfo processCmdKey = typeof(QuickInfoDialog).GetMethod("ProcessCmdKey", flags);
        MethodInfo onDeactivate = typeof(QuickInfoDialog).GetMethod("OnDeactivate", flags);
        // Calls the protected key and deactivate handlers directly; each must close the pop-up for
        // OpenOverLabel's checks to pass.
        OpenOverLabel(dialog => processCmdKey.Invoke(dialog, new object[] { Message.Create(dialog.Handle, 0x100, (IntPtr)27, IntPtr.Zero), Keys.Escape }));
        OpenOverLabel(dialog => onDeactivate.Invoke(dialog, new object[] { EventArgs.Empty }));
    }

    [Fact]
    public void ResizeKeepsAMinimumHeightInsideTheWorkingArea()
    {
        Size small = Size.Empty, tall = Size.Empty;
        Rectangle area = Rectangle.Empty, placed = Rectangle.Empty;
        OpenOverLabel(dialog =>
        {
            area = Screen.FromControl(dialog).WorkingArea;
            // A 10 by 10 request still gives a client height of 34.
            dialog.OnParentResizeRequested(new Size(10, 10));
            small = dialog.ClientSize;
            // The pop-up is moved past the right edge and then asks for twice the working height.
            // The height is cut to the working area's and the pop-up is pulled back inside it.
            dialog.Left = area.Right - 5;
            dialog.OnParentResizeRequested(new Size(10, area.Height * 2));
            tall = dialog.ClientSize;
            placed = dialog.Bounds;
            QuickInfoDialog.CloseQuickInfo("");
        });
        Assert.Equal(34, small.Height);
        Assert.Equal(area.Height, tall.Height);
        Assert.True(placed.Right <= area.Right);
    }
}
