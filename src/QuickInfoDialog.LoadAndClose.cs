using System;
using System.Windows.Forms;

using Bentley.Properties;

namespace Bentley.ElementInfo
    {
    /// <summary>
    /// The rest of the quick info pop-up: filling it with the element under the cursor, and closing it.
    /// </summary>
    public partial class QuickInfoDialog
        {
        /// <summary>
        /// Fills the pane with the hit element's properties and puts its control in the pop-up at the
        /// cursor, inside a panel that routes the pane's resize requests back to this dialog.
        /// </summary>
        protected override unsafe void OnLoad (EventArgs e)
            {
            RoutedResizableParentPanel panel = new RoutedResizableParentPanel (this);

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = Control.MousePosition;
            panel.Dock = DockStyle.Fill;
            Controls.Add (panel);

            m_propertyPane = new ElementPropertyPane (this);
            m_propertyPane.WinformsControl.Dock = DockStyle.Fill;
            panel.Controls.Add (m_propertyPane.WinformsControl);
            m_propertyPane.ShowElement (m_thisElm, m_modelRef);

            base.OnLoad (e);
            }

        /// <summary>
        /// Closes the dialog once, after the current message has been handled. A close that is already
        /// queued or under way is not queued again.
        /// </summary>
        private void QueueClose ()
            {
            if (m_closeQueued || m_closing)
                return;

            m_closeQueued = true;
            BeginInvoke (new MethodInvoker (delegate { CloseQuickInfoDialog (false); }));
            }

        /// <summary>
        /// Closes the dialog now, or queues the close when queueIn is set.
        /// </summary>
        private void CloseQuickInfoDialog (bool queueIn)
            {
            if (queueIn)
                {
                QueueClose ();
                return;
                }

            if (m_closing)
                return;

            m_closing = true;
            Close ();
            }
        }
    }
