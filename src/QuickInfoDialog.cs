/*
 * Shows the properties of the element under the current AccuSnap hit in a borderless modal pop-up
 * at the cursor. QuickInfoFromCursor builds the dialog from the hit's display path and keeps it in
 * s_quickInfoDialog, so the close key-ins can reach it while ShowDialog blocks. The dialog closes
 * itself when it loses activation, unless activation moves to another WinForms window of this
 * process. Resize requests from the property pane reach OnParentResizeRequested through
 * RoutedResizableParentPanel, and that method keeps the pop-up inside the screen's working area.
 * Closing clears the static reference and calls mdlView_setFunction1 for the add-in.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Bentley.UI.Controls.WinForms;
using Bentley.UI.Controls.WinForms.GroupPanel;

using Bentley.Ustn;
using Bentley.MicroStation.WinForms;

using Bentley.Properties;

namespace Bentley.ElementInfo
    {
    public partial class QuickInfoDialog : Adapter, Bentley.Properties.IElementListProvider, IResizableParent
        {
        /// <summary>
        /// Window messages that WndProc watches to decide when the pop-up should close itself.
        /// </summary>
        private const int WM_ACTIVATE = 0x06;
        private const int WM_ACTIVATEAPP = 0x1C;
        private const int WM_WINDOWPOSCHANGING = 0x46;
        private const int WM_NCACTIVATE = 0x86;

        private static QuickInfoDialog  s_quickInfoDialog = null;
        private unsafe IElementRef*     m_thisElm = null;
        private unsafe DgnModelRef*     m_modelRef = null;
        private bool                    m_closeQueued = false;
        /// <summary>
        /// Set by WndProc when a z-order change puts another WinForms window of this process next.
        /// While set, losing activation does not close the pop-up.
        /// </summary>
        private bool                    m_preventAutoClose = false;
        private bool                    m_closing = false;
        private ElementPropertyPane     m_propertyPane = null;

        /// <summary>
        /// Takes the model from the root of the display path and the element at index 0; OnLoad
        /// later passes both to the property pane. If either native call throws, sawException is
        /// still true, so the half-built form is disposed before the exception leaves.
        /// </summary>
        private unsafe QuickInfoDialog (DisplayPath* pathIn)
            {
            bool sawException = true;
            
            try
                {
                m_modelRef = (DgnModelRef*)NativeMethods.mdlDisplayPath_getPathRoot (pathIn);
                m_thisElm = NativeMethods.mdlDisplayPath_getElem (pathIn, 0);

                sawException = false;
                }
            finally
                {
                if (sawException)
                    base.Dispose(true);
                }
            }

        /// <summary>
        /// The static is cleared only if it still refers to this instance, so disposing an older
        /// dialog never drops a newer one.
        /// </summary>
        private void ReleaseCurrentInstance()
            {
            if (this == s_quickInfoDialog)
                s_quickInfoDialog = null;
            }
        /// <summary>
        /// base.Dispose(true) runs in a finally block, so the form is released even if clearing the
        /// static throws.
        /// </summary>
        protected override void Dispose (bool disposing)
            {
            if (disposing)
                {
                try
                    {
                    ReleaseCurrentInstance();
                    }
                finally
                    {
                    base.Dispose (true);
                    }
                return;
                }
            base.Dispose (false);
            }
        /// <summary>
        /// Override of Form.ProcessCmdKey
        /// Looks for Escape and closes the dialog when it is encountered
        /// </summary>
        /// <param name="msg">Windows.Forms.Message struct representing the window message to process</param>
        /// <param name="keyData">Specifies which key was pressed</param>
        /// <returns>True if msg was processed by the control, otherwise False</returns>
        protected override bool ProcessCmdKey (ref Message msg, Keys keyData)
            {
            // The close is queued rather than done now, so this method can return true and the
            // Escape key is consumed before the form goes away.
            if ((msg.Msg == 0x100) && (Keys.Escape == keyData))
                {
                QueueClose();

                return true;
                }

            // Allow base class to handle message
            return base.ProcessCmdKey (ref msg, keyData);
            }
        /// <summary>
        /// The auto-close on deactivation is skipped while WndProc has marked the activation change
        /// as one to another window of this process.
        /// </summary>
        protected override void OnDeactivate (EventArgs e)
            {
            if (!m_preventAutoClose)
                {
                QueueClose();
                }
            }

        /// <summary>
        /// Works in two passes. Before the base handles the message, m_preventAutoClose is updated,
        /// so base handling and the checks after it see the current value. After the base handles
        /// it, deactivation messages queue a close; repeats are harmless because QueueClose ignores
        /// a second request.
        /// </summary>
        protected override unsafe void WndProc (ref Message m)
            {
            switch (m.Msg)
                {
                case WM_WINDOWPOSCHANGING:
                    {
                    m_preventAutoClose = false;
                    tagWINDOWPOS* windowPos = (tagWINDOWPOS*)(m.LParam.ToPointer());
                    // Only when the masked flags equal 0x13, and the window placed before it is a
                    // control of this process, is auto-close held off.
                    if (0x13 == (windowPos->flags & 0x17))
                        {
                        uint nextWindow = (uint) windowPos->hwndInsertAfter;
                        if (0 != nextWindow)
                            {
                            IntPtr nextWindowIntPtr = new IntPtr (nextWindow);
                            if (null != Control.FromHandle (nextWindowIntPtr))
                                {
                                m_preventAutoClose = true;
                                }
                            }
                        }
                    }
                    break;

                case WM_ACTIVATE:
                    // A non-zero wParam means the window is being activated, so any earlier
                    // hold-off is cleared.
                    if (IntPtr.Zero != m.WParam)
                        {
                        m_preventAutoClose = false;
                        }
                    break;

                case WM_ACTIVATEAPP:
                    m_preventAutoClose = false;
                    break;
                }

            // Allow base class to handle message
            base.WndProc (ref m);

            switch (m.Msg)
                {
                case WM_ACTIVATEAPP:
                    // When the whole application is deactivated, the pop-up closes even if
                    // m_preventAutoClose is set.
                    if (IntPtr.Zero == m.WParam)
                        {
                        QueueClose();
                        }
                    break;

                case WM_NCACTIVATE:
                case WM_ACTIVATE:
                    if ((IntPtr.Zero == m.WParam) && !m_preventAutoClose)
                        {
                        QueueClose();
                        }
                    break;
                }
            }
        public static unsafe void QuickInfoFromCursor (string args)
            {
            DisplayPath*    path;

            path = (DisplayPath*) NativeMethods.mdlAccuSnap_getCurrentHit();
            if (null != path)
                {
                // ShowDialog is modal and returns only after the dialog closes, which does not
                // dispose it, so it is disposed here. Without a snap hit, nothing is shown.
                using (s_quickInfoDialog = new QuickInfoDialog (path))
                    {
                    s_quickInfoDialog.ShowDialog();
                    }
                }
            }
        /// <summary>
        /// Closes the current pop-up at once, not queued. If none is open, nothing happens.
        /// </summary>
        public static void CloseQuickInfo (string args)
            {
            if (null != s_quickInfoDialog)
                {
                s_quickInfoDialog.CloseQuickInfoDialog (false);
                }
            }

        /// <summary>
        /// Acts only while the pop-up is the active form, and queues the close so it runs after the
        /// current message.
        /// </summary>
        public static void CloseCurrent()
            {
            if ((null != s_quickInfoDialog) && (s_quickInfoDialog == Form.ActiveForm))
                {
                s_quickInfoDialog.CloseQuickInfoDialog(true);
                }
            }
        #region IElementListProvider Members

        /// <summary>
        /// The add and remove accessors store nothing, so handlers attached here are never kept.
        /// </summary>
        public virtual event ElementListChangedHandler ElementListChanged
          { add { } remove { } }
        #endregion

        /// <summary>
        /// The static is cleared here as well, so the later Dispose finds nothing left to release.
        /// ElementInfo.Get() must return the running add-in, or the descriptor call fails.
        /// </summary>
        protected override unsafe void OnClosed (EventArgs e)
            {
            s_quickInfoDialog = null;

            IntPtr mdlDescPtr = ElementInfo.Get().GetMdlDescriptor();
            
            NativeMethods.mdlView_setFunction1 (UpdateFunction.MDLVIEW_UFI_UPDATE_AFTER_CALLBACKS, (mdlDesc*)mdlDescPtr.ToPointer(), 0);
            
            base.OnClosed(e);
            }

        #region IResizableParent Members
        public virtual bool AllowParentResize
            {
            get { return true; }
            }
        /// <summary>
        /// Uses the screen under the cursor, while OnParentResizeRequested clamps to the screen
        /// that holds the dialog.
        /// </summary>
        public virtual Size MaximumPossibleSize
            {
            get
                {
                Rectangle     screenArea = Screen.FromPoint(Control.MousePosition).WorkingArea;
                return screenArea.Size;
                }
            }

        /// <summary>
        /// The width stays at the current client width. The height is the requested height plus 2,
        /// and never less than 34. With a working area of 0..1920 by 0..1040 and a width of 300, a
        /// requested height of 500 becomes 502. A Left of 1800 is moved to min(1800, 1620) = 1620,
        /// and a Top of 700 is moved to min(700, 538) = 538. Because Math.Max is applied last, the
        /// left or top edge of the working area wins when the window is larger than the area.
        /// </summary>
        public virtual void OnParentResizeRequested(Size requestedClientSize)
            {        
            const int       FixedHeight = 32;
            const int       VerticalTotalMargins = 2;

            const int       MinHeight = FixedHeight + VerticalTotalMargins;

            Size effectiveRequestedSize = requestedClientSize;
            effectiveRequestedSize.Width = this.ClientSize.Width;
            effectiveRequestedSize.Height = Math.Max (effectiveRequestedSize.Height + VerticalTotalMargins, MinHeight);

            Rectangle     screenArea = Screen.FromControl(this).WorkingArea;
            
           
            base.Left = Math.Max (Math.Min (base.Left, screenArea.Right - effectiveRequestedSize.Width), screenArea.Left);
    
            base.Top = Math.Max (Math.Min (base.Top, screenArea.Bottom - effectiveRequestedSize.Height), screenArea.Top);
            Size screenSize = screenArea.Size;
            // The clamped size and the working-area size go to IntersectSizes, and its result
            // becomes the client size. The border is removed in OnLoad, so the client size is the
            // window size.
            Size intersectedSize = ControlUtilities.IntersectSizes (effectiveRequestedSize, screenSize, true);
            base.ClientSize = intersectedSize;
            }
        #endregion
        }
    }
/// <summary>
/// Sits between the pop-up and the property pane's control and forwards each IResizableParent call
/// to the wrapped control. In OnLoad that control is the dialog itself.
/// </summary>
internal class RoutedResizableParentPanel: System.Windows.Forms.Panel, Bentley.UI.Controls.WinForms.GroupPanel.IResizableParent
    {
    private Bentley.UI.Controls.WinForms.GroupPanel.IResizableParent      m_routedControl;
    public RoutedResizableParentPanel (Bentley.UI.Controls.WinForms.GroupPanel.IResizableParent routedControl)
        {
        bool                                                sawException = true;

        try
            {
            // A null target throws, and sawException being set disposes the panel before the
            // exception leaves.
            if (null == routedControl)
                throw new ArgumentNullException ("routedControl");
            m_routedControl = routedControl;

            sawException = false;
            }
        finally
            {
            if (sawException)
                Dispose(true);
            }
        }
    #region IResizableParent Members
    public virtual bool AllowParentResize
        {
        get { return m_routedControl.AllowParentResize; }
        }
    public virtual Size MaximumPossibleSize
        {
        get { return m_routedControl.MaximumPossibleSize; }
        }
    public virtual void OnParentResizeRequested(Size requestedClientSize)
        {
        m_routedControl.OnParentResizeRequested (requestedClientSize);
        }
    #endregion
    }
