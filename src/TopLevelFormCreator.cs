/*
 * Builds the form that hosts an ElementInfoDialog's GuiForm. The form is an Adapter attached as a
 * top-level form of the add-in under the GuiForm's name and sized 300 by 800. It carries help info
 * from two config variables, and it has no toolbar or main menu.
 */
using System.Windows.Forms;

using Bentley.MicroStation.WinForms;

namespace Bentley.ElementInfo
    {
    public class TopLevelFormCreator : ITopLevelFormCreator
        {
        private ElementInfoDialog m_elementInfoDialog;
        public TopLevelFormCreator (ElementInfoDialog elementInfoDialogIn)
            {
            m_elementInfoDialog = elementInfoDialogIn;
            }
        #region ITopLevelFormCreator Members

        public virtual Form CreateTopLevelForm (GuiForm guiFormIn)
            {
            Adapter adapter;

            adapter = new Adapter();
            adapter.AttachAsTopLevelForm (ElementInfo.Get(), true, guiFormIn.Name);
            adapter.Size = new System.Drawing.Size (300, 800);
            // The dialog learns through its FormDisposedCallback when this form is disposed.
            adapter.Disposed += new System.EventHandler (m_elementInfoDialog.FormDisposedCallback);
            adapter.SetHelpInfo (Bentley.Internal.MicroStation.Interop.MdlConfigVar.GetExpandedConfigVar ("_USTN_HELPNAMESPACE"), Bentley.Internal.MicroStation.Interop.MdlConfigVar.GetExpandedConfigVar ("_USTN_HELPTAG_ELEMENTINFO"));
            return adapter;
            }
        public virtual ToolBar GetToolBarForTopLevelForm (GuiForm guiFormIn)
            {
            return null;
            }
        public virtual MainMenu GetMainMenuForTopLevelForm (GuiForm guiFormIn)
            {
            return null;
            }
        #endregion
        }
    }
