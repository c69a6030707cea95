using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Bentley.DesignExplorer;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.UI.Controls.WinForms.GroupPanel;
using Bentley.Windowing;
using Bentley.MicroStation.WinForms;
using Bentley.UI.Controls.WinForms;
using Bentley.ECObjects.Instance;
using Bentley.Properties;
using PropertyManager = Bentley.Properties.PropertyManager;
using Bentley.ECObjects.UI;
using Bentley.PowerPlatform.FeatureAspects;

namespace Bentley.ElementInfo
{
    /// <summary>
    /// Marks classes in the assemblies listed by MS_ELEMENTINFO_PROVIDERS. Get passes this type to
    /// LoadAssemblyListByConfigVar when it first creates the dialog.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class InstanceOnLoadAttribute : Attribute
    {}

    public partial class ElementInfoDialog : DesignExplorerDialog, IActionGenerator
    {
        /// <summary>
        /// The single instance handed out by Get. ReleaseNativeAndStaticResources sets it back to
        /// null, so the next Get builds a fresh dialog and default provider.
        /// </summary>
        private static ElementInfoDialog s_elementInfoDialog = null;
        public static String ORGANIZE_BY_NONE = "None";
        public static String ORGANIZE_BY_TYPE = "Type";

        private static String ELEMENT_INFO_DIALOG_PROPERTIES_ACTION = "ElementInfoPropertiesAction";

        private WindowContent m_windowContent = null;

        // Created and owned by this class - one default selection provider created that 
        // supplies the element content of the active model.
        private IProvider m_defaultSelectionProvider = null;
        // Set by caller - button or keyin - is not disposed by this class
        private IProvider m_currentSelectionProvider = null;

        /// <summary>
        /// True only for the default provider created in Get. Only that provider is disposed by
        /// this class.
        /// </summary>
        private Boolean   m_ownsSelectionProvider = false;

        /// <summary>
        /// If subscribing to the add-in events throws, the finally block disposes the base form.
        /// The exception still propagates, so s_elementInfoDialog stays null and the next Get can
        /// try again.
        /// </summary>
        private ElementInfoDialog(String formNameIn) : base(formNameIn)
        {
            Boolean fullyConstructed;
            ElementInfo ai;

            // if the construction of this form fails, the 
            // form pointer will be left as NULL so that the initialization
            // routine can cleanly try to create it again next time the
            // dialog is started (if the form were not null, GET would 
            // *think* the form was created and not try to initialize it.

            fullyConstructed = false;
            m_defaultSelectionProvider = null;
            m_ownsSelectionProvider = false;

            try
            {
                ai = ElementInfo.Get();
                ai.NewDesignFileEvent += new Bentley.MicroStation.AddIn.NewDesignFileEventHandler(this.FileChangeCallback);
                ai.SelectionChangedEvent += new Bentley.MicroStation.AddIn.SelectionChangedEventHandler(this.ElementSelectionCallback);

                fullyConstructed = true;

            }
            
            finally 
            {
                if (!fullyConstructed) 
                {
                    base.Dispose(true);
                } 
            }
        }

        /// <summary>
        ///  releases managed resources that this dll references
        /// </summary>
        void DisposeManagedResources()
        {
            // always release static and native resources first
            ReleaseNativeAndStaticResources();
        }


        /// <summary>
        ///  releases unmanaged resources that this dll references
        /// </summary>
        void DisposeUnmanagedResources()
        {
            // always release static and native resources first
            ReleaseNativeAndStaticResources();
        }




        /// <summary>
        /// Settings are saved before Dispose. Dispose runs the release path, which unhooks the
        /// events and clears the static instance.
        /// </summary>
        internal void FormDisposedCallback(Object senderIn, EventArgs eventArgsIn) 
        { 
            // save settings one last time, as when the app session exits, the
            // form / forms get disposed, but the managed env is left intact.
            // next time the app is launched nothing goes thru the constructor,
            // so nothing loads the settings back in and saving them to DB here leaves the
            // DB in the state the user expects the app to be.
            SaveSettingsToUserPref();

            // form has been closed - release static resources
            Dispose();
        }

        /// <summary>
        /// Called from both dispose paths. Every step is guarded or resets a field, so a second
        /// call does nothing harmful. Unsubscribing works because delegates compare equal by target
        /// and method.
        /// </summary>
        private void ReleaseNativeAndStaticResources()
        {
            ElementInfo ai;
            WindowContent wc;
            IDisposable idispose;

            ai = ElementInfo.Get();
            ai.NewDesignFileEvent -= new Bentley.MicroStation.AddIn.NewDesignFileEventHandler(this.FileChangeCallback);
            ai.SelectionChangedEvent -= new Bentley.MicroStation.AddIn.SelectionChangedEventHandler(this.ElementSelectionCallback);

            // Only the provider created by this class is disposed. Providers set by callers are
            // left alone.
            if (m_ownsSelectionProvider)
            {
                idispose = m_defaultSelectionProvider as IDisposable;
                if (null != idispose)
                {
                    idispose.Dispose();
                }
            }
            m_ownsSelectionProvider = false;
            m_defaultSelectionProvider = null;

            wc = m_windowContent ;
            if (null != wc) 
            {
                wc.Close();
                m_windowContent = null;
            }

            // The static reference is cleared only when it points at this object, so disposing a
            // stray instance cannot orphan the live dialog.
            if (this == s_elementInfoDialog) 
            {
                s_elementInfoDialog = null;
            }
        }




        /// <summary>
        /// Only the before-close notification is handled. The grid is cleared while the element
        /// references in its rows still resolve.
        /// </summary>
        private void FileChangeCallback(Bentley.MicroStation.AddIn addIn, Bentley.MicroStation.AddIn.NewDesignFileEventArgs eventArgsIn)
        {
            if (Bentley.MicroStation.AddIn.NewDesignFileEventArgs.When.BeforeDesignFileClose == eventArgsIn.WhenCode)
            {
                // clear the dialog before the design file is closed - while the element model references in the rows
                // continue to behave correctly
                if (null != PropertyGrid) 
                {
                    PropertyGrid.Clear();
                }
            }
        }

        /// <summary>
        /// A displayed panel is reloaded, so that it shows the new selection.
        /// </summary>
        private void ElementSelectionCallback(Bentley.MicroStation.AddIn addIn, Bentley.MicroStation.AddIn.SelectionChangedEventArgs eventArgsIn)
        {
            if (IsDisplayed())
            {
                Reload();
            }
        }

        /// <summary>
        /// Either opens the navigator, or depending on its current state does a "common click action" which is
        /// appropriate for the Bentley User Interface Style.
        /// </summary>
        /// <param name="formIn"></param>
        private void ToggleDialogState(GuiForm formIn)
        {
            // Assumes m_windowContent is non-null. The only caller invokes this when the form
            // exists, is docked and toggling was requested.
            if (m_windowContent.Minimized)
            {
                Adapter dialog = formIn.WinformsControl as Adapter;
                if (null != dialog)
                {
                    dialog.Restore();
                }
            }
            else if (m_windowContent.Tabbed && !m_windowContent.Active)
            {
                // currently it is tabbed but not active, show it on the top
                m_windowContent.Focus();
            }
            else if (m_windowContent.AutoHideCollapsed)
            {
                // currently it is docked but collapsed
                m_windowContent.AutoHideExpand();
            }
            else if (m_windowContent.AutoHideExpanded)
            {
                // currently it is docked but expanded
                m_windowContent.AutoHideCollapse();
            }
            else
            {
                DoCloseIfOpen();
            }
        }


        /// <summary>
        /// A new form is simply shown. An existing one is restored from whichever docking state it
        /// is in, and is focused when grabFocus is set.
        /// </summary>
        private void ShowOrFocusDialog(GuiForm formIn, Boolean formCreatedIn, Boolean grabFocus)
        {
            if (formCreatedIn)
            {
                formIn.Show();
            }
            else
            {
                Adapter panel;

                // the win content may be null - a result of a title bar close button click.
                // we may want to handle this differently in the future...
                WindowContent wc = m_windowContent;
                if (null == wc)
                {
                    System.Diagnostics.Debug.Assert(false, "Window Content is null");
                }
                else
                {
                    if (wc.Minimized)
                    {
                        panel = formIn.WinformsControl as Adapter;
                        if (null != panel)
                        {
                            panel.Restore();
                        }
                    }
                    else if (m_windowContent.Tabbed && !m_windowContent.Active && grabFocus)
                    {
                        // currently it is tabbed but not active, show it on the top
                        m_windowContent.Focus();
                    }
                    else if (m_windowContent.AutoHideCollapsed)
                    {
                        // currently it is docked but collapsed
                        m_windowContent.AutoHideExpand();
                    }
                    else if (m_windowContent.AutoHideExpanded)
                    {
                        // currently it is docked but expanded
                        m_windowContent.AutoHideCollapse();
                    }
                    else
                    {
                        formIn.Show();
                    }

                    // if we got a request to grab the focus - show the window (if it was hidden) and focus it
                    if (grabFocus)
                    {
                        m_windowContent.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Ensures the tree has content. If no provider is enabled, provider 0 is enabled and made
        /// visible. If some are enabled but none are visible, the last enabled one found is made
        /// visible. With zero providers nothing changes.
        /// </summary>
        private void CheckIfAtleastOneProviderIsEnabledOrVisible()
        {
            int numberOfProvidersLoaded = ProviderManager.GetProviderCount();

            if (numberOfProvidersLoaded > 0)
            {
                Boolean atLeastOneProviderFound = false;
                Boolean atLeastOneProviderIsVisible = false;
                IProvider enabledProvider = null;

                for (int i = 0; i < numberOfProvidersLoaded; ++i)
                {
                    IProvider provider = ProviderManager.GetProvider(i);
                    if (provider.IsEnabled)
                    {
                        atLeastOneProviderFound = true;
                        enabledProvider = provider;
                    }

                    if (provider.Visible)
                    {
                        atLeastOneProviderIsVisible = true;
                    }
                }

                if (atLeastOneProviderFound == false)
                {
                    IProvider providerToBeShown = ProviderManager.GetProvider(0);
                    providerToBeShown.Enable();
                    providerToBeShown.Visible = true;
                }
                else if (atLeastOneProviderIsVisible == false)
                {
                    enabledProvider.Visible = true; // at least one node has to be visible
                }
            }
        }

        /// <summary>
        /// Function invoked when button is pressed on dialog. If the button's Tag is a provider, 
        /// toggles whether that provider is enabled
        /// </summary>
        /// <param name="sender">button that invoked this action</param>
        /// <param name="args">mouse parameters passed into this call, Null if key pressed on button</param>
        /// 
        protected virtual void DialogToolAction(Object sender, MouseEventArgs args)
        {
            // Assumes the sender is a ToolStripButton. A provider in the Tag toggles and rebuilds.
            // The string "DIALOG PROPERTIES" in the Tag opens the settings dialog instead.
            ToolStripButton button = sender as ToolStripButton;
            IProvider button_provider = button.Tag as IProvider;

            if (null != button_provider)
            {
                // turn the target on or off
                if (button_provider.IsEnabled)
                {
                    button_provider.Disable();
                }
                else
                {
                    button_provider.Enable();
                }
                BuildAndShowDialog(null, false);
            }

            String tagString = button.Tag as String;
            if  (null != tagString && tagString.Equals("DIALOG PROPERTIES")) 
            {
                DialogPropertiesAction(null);
            }
        }



        /// <summary>
        /// Only type and name group by property value. Any other name groups by sequence.
        /// </summary>
        internal void ApplyOrganizeBy(String organizePropertyName)
        {
            NavigatorOrganizeStyle organizeStyle;

            organizeStyle = NavigatorOrganizeStyle.BySequence;
            if (ORGANIZE_BY_TYPE == organizePropertyName ||
                DgnProvider.PROPERTY_NAME          == organizePropertyName)
            {
                organizeStyle = NavigatorOrganizeStyle.ByProperty;
            }

            ApplyOrganizeBy(organizePropertyName, organizeStyle);
        }

        public IProvider DefaultSelectionProvider
        {
            get
            {
                return m_defaultSelectionProvider;
            }
            // Disposes the previous default provider only while this class owns it; a value set
            // here belongs to the caller. It then also makes the new value current, which moves it
            // into the provider manager.
            set
            {
                if (m_ownsSelectionProvider)
                {
                    IDisposable dispose = m_defaultSelectionProvider as IDisposable;
                    if (null != dispose)
                    {
                        dispose.Dispose();
                    }
                }
                m_ownsSelectionProvider = false;
                m_defaultSelectionProvider = value;

                CurrentSelectionProvider = value;
            }
        }


        public IProvider CurrentSelectionProvider
        {
            get
            {
                return m_currentSelectionProvider;
            }
            // A provider being replaced is removed from the manager and disabled, and the new one
            // is added and enabled. Assigning the same provider again does nothing, and null just
            // removes the old one.
            set
            {
                IProvider oldValue = m_currentSelectionProvider;

                if (value != oldValue)
                {
                    if (null != oldValue)
                    {
                        ProviderManager.RemoveProvider(oldValue);
                        m_currentSelectionProvider.Disable();
                    }

                    m_currentSelectionProvider = value;
                    if (null != value)
                    {
                        ProviderManager.AddProvider(value);
                        m_currentSelectionProvider.Enable();
                    }
                }
            }
        }

        public override ECPropertyPane PropertyPane
        {
            get
            {
                ElementInfo                 ei;

                ei = ElementInfo.Get();
                return ei.GetPropertyPane("NavigatorPropGridState");
            }
        }

        // client extension to provide a mechanism to insert dialog actions for ElementInfo
        public virtual int GetActionList(NavigatorNode nodeIn, List<Bentley.DesignExplorer.Action> actionArrayOut)
        {
            return (0);
        }

    
        /// <summary>
        /// The first call builds the dialog and its owned default provider. Ownership is set after
        /// the setter has run, so the setter does not dispose anything on this first assignment.
        /// The call then loads provider assemblies and reads saved settings.
        /// </summary>
        public static ElementInfoDialog Get()
        {
            if (null == s_elementInfoDialog)
            {
                ElementInfo ei;
                SelectionProvider defaultProvider;

                ei = ElementInfo.Get();
                s_elementInfoDialog = new ElementInfoDialog(ei.GetLocalizedString("FORM_NAME_ElementInfo"));
                defaultProvider = new SelectionProvider(ei, "Selection", ei);
                defaultProvider.DrillDownOnSelect = false;

                s_elementInfoDialog.DefaultSelectionProvider = defaultProvider;
                s_elementInfoDialog.m_ownsSelectionProvider = true;

                // add dialog to actiongenerator - make dialog checks key-in to see if is should be active (see below) 
                // additional providers will not be added through this mechanism by default
                defaultProvider.ActionGeneratorManager.AddActionGenerator(s_elementInfoDialog);

                Bentley.MicroStation.AddIn.LoadAssemblyListByConfigVar("MS_ELEMENTINFO_PROVIDERS", "ELEMENTINFO", 
                    typeof(InstanceOnLoadAttribute), false, null);

                s_elementInfoDialog.ReadSettingsFromUserPref();
           }

            return s_elementInfoDialog;
        }


        /// <summary>
        /// False until a docked window exists. That window is created on the first build and
        /// cleared again on close.
        /// </summary>
        static internal Boolean IsDialogCreated()
        {
            if (null == s_elementInfoDialog ||
                null == s_elementInfoDialog.m_windowContent)
            {
                return false;
            }

            return true;
        }





        /// <summary>
        /// Builds the dialog showing the dialog properties
        /// No Navigator nodes to update from this call
        /// </summary>
        /// <param name="navigatorNodesIn">IN ignored</param>
        /// <returns>outcome of any possible built-in actions</returns>
        public static int DialogPropertiesAction(List<NavigatorNode> navigatorNodesIn)
        {
            ElementInfoDialog eid;
            eid = ElementInfoDialog.Get();

            // The settings are edited through a property grid over a single instance. A modal copy
            // is taken first, so Cancel can restore the earlier values.
            ECInstanceList elementInfoDialogProperties = new ECInstanceList();
            ElementInfoDialogPropertyEnabler enabler = new ElementInfoDialogPropertyEnabler();
            Object obj = enabler.Schema;  // Read in the schema....
            ECInstanceListSet instanceListSet = new ECInstanceListSet();

            elementInfoDialogProperties.Add(enabler.ElementInfoDialogPropertiesClass.CreateInstance(eid));
            instanceListSet.Add(elementInfoDialogProperties);

            ElementInfoDialogPropDlg infoDlg = new ElementInfoDialogPropDlg();

            NavigatorPropertyGrid propGrid = infoDlg.PropertyGrid;
            ECInstanceListSet edi_model_savedForLater =  PropertyManager.MakeModalCopy(instanceListSet);
            propGrid.InstanceListSet = instanceListSet;
            propGrid.Reload();
            // Each group panel reports size changes back to the settings dialog. The enumerator is
            // disposed even if hooking a handler throws.
            IEnumerator<GroupPanel> groupPanels = ((propGrid.WinformsControl as GroupPanelContainer).GroupPanels).GetEnumerator();
            try
            {
                while (groupPanels.MoveNext())
                {
                    groupPanels.Current.ClientSizeChanged += new EventHandler(infoDlg.ClientSizeChangeHandler);
                }
            }
            finally
            {
                groupPanels.Dispose();
            }
            DialogResult dialogResult = infoDlg.ShowDialog();
            infoDlg.Dispose();
            // Cancel restores the copy and returns without touching the panel. OK either rebuilds
            // a displayed panel, or saves settings and disposes a hidden one.
            if (DialogResult.Cancel == dialogResult)
            {
                //  restore model back to its previous state
                PropertyManager.AcceptModalCopy(instanceListSet, edi_model_savedForLater);
                return (0);
            }

            if (eid.IsDisplayed())
            {
                eid.BuildAndShowDialog(null, false);
            }
            else
            {
                // in case user closes Element Info dialog from Dialog Toggles (not GUI)
                // we need to save settings - can't go through friendly FormDisposedCallback mechanism
                eid.SaveSettingsToUserPref();

                // no longer need to respond to call backs
                eid.Dispose();
            }

            return (0);
        }


        /// <summary>
        /// The public overload always grabs focus.
        /// </summary>
        public void BuildAndShowDialog(String stringIn, Boolean toggleStateIfOpenIn)
        {
            BuildAndShowDialog(stringIn, toggleStateIfOpenIn, true);
        }

        internal void BuildAndShowDialog(String stringIn, Boolean toggleStateIfOpenIn, Boolean grabFocus)
        {
            // shouldn't add the same form twice - FormCreator
            var fm = FormManager.Instance;
            GuiForm form = fm.GetForm(FormName);

            // A toggle on an existing, docked form changes its docking state only. No providers
            // are checked and nothing is reloaded.
            if (null != form && toggleStateIfOpenIn && null != m_windowContent)
            { 
                ToggleDialogState(form);
            }
            else
            {
                Boolean formCreatedNow = false;

                if (null == form)
                {
                    form = fm.CreateForm(FormName, new TopLevelFormCreator(this), "");
                    formCreatedNow = true;
                }

                CheckIfAtleastOneProviderIsEnabledOrVisible();

                // Controls are added on every build, including to an existing form.
                AddControlsToForm(form, ElementExplorer.Get());
                foreach (ToolStripButton button in ToolButtons)
                {
                    button.MouseUp += new MouseEventHandler(this.DialogToolAction);
                }

                var maPanel = form.WinformsControl as Adapter;
                if (null != maPanel)
                {
                    maPanel.AutoOpen = true;

                    // the silent load is a work around to deal with a case where an AP uses both these keyins. 
                    // In that situation if the user does one toggle MicroSTationElementInfo's AP will setup that
                    // dialog to come up on startup and then a second toggle on ElementInfo dialog will come up until failing on dialog init 
                    // because we can't have both dialogs with the same name.
                    maPanel.AutoOpenKeyin = "mdl silentload elementinfo,,DEFAULTDOMAIN;mdl keyin elementinfo element info dialog init";
                    maPanel.NETDockable = true;
                    maPanel.IconName = "ElementInfo";
                }

                // The docked window is created only when the form is new. The dock side comes from
                // the saved DialogDock setting, and anything other than Left docks on the right.
                if (formCreatedNow) 
                {
                    WindowManager wm;

                    wm = WindowManager.GetForMicroStation();

                    if (DockLocation.Left == Bentley.PowerPlatform.FeatureAspects.Properties.ElementInfo.DialogDock)
                    {
                        m_windowContent = wm.DockPanel(form.WinformsControl, "Element Info",
                                            FormName, DockLocation.Left, new Size(100, 100), new Size(100, 100));
                    }
                    else 
                    {
                        m_windowContent = wm.DockPanel(form.WinformsControl, "Element Info",
                                            FormName, DockLocation.Right, new Size(100, 100), new Size(100, 100));
                    }

                    m_windowContent.CanDockHorizontally = false;

                    if (null != maPanel)
                    {
                        m_windowContent.Icon = maPanel.Icon;
                        m_windowContent.IconName = maPanel.IconName;
                    }
                }

                Reload();

                form.DoLayout();

                ShowOrFocusDialog(form, formCreatedNow, grabFocus);
            }
        }

        internal void Focus()
        {
            if (null != m_windowContent)
            {
                var fm = FormManager.Instance;
                GuiForm form = fm.GetForm(FormName);
                if (null != form)
                {
                    ShowOrFocusDialog(form, false, true);
                }
            }
        }

        /// <summary>
        /// Closes the docked window and drops the reference. The dialog object and its providers
        /// stay alive for the next build.
        /// </summary>
        public void DoCloseIfOpen()
        {
            WindowContent wc = m_windowContent;

            if (null != wc)
            {
                wc.Close();
                m_windowContent = null;
            }
        }

        /// <summary>
        /// used to dispose of resources
        /// called by client code and clean up of garbage collected resources
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            { 
                //If disposing equals true, dispose all resources
                try
                {
                    // dispose of managed and unmanaged resources - static resources first
                    DisposeManagedResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // finalizer calls Dispose(false)
                try
                {
                    // dispose unmanaged resources
                    DisposeUnmanagedResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
