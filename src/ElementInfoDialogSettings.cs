/*
 * Exposes the element info dialog's settings as lightweight EC properties and shows them in a
 * modal settings window. Reading the schema or the properties class builds the property
 * definitions once, on first use. These are a Browse struct with one toggle per provider, an
 * organize-by choice list and a property-grid toggle. Every leaf property shares one int or one
 * boolean accessor, which gets the dialog as instance data and the property name as property data,
 * and sends each read or write to the dialog or to the provider with that name. The window holds a
 * navigator property grid and OK/Cancel buttons, and resizes itself to fit the grid.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Bentley.UI.Controls.WinForms.GroupPanel;

using Bentley.MicroStation.WinForms;

using Bentley.ECObjects.Schema;
using Bentley.ECObjects.Lightweight;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.UI;
using Bentley.Properties;

using Bentley.DesignExplorer;
using Bentley.DesignExplorer.ElementExplorer;

namespace Bentley.ElementInfo
    {
    /// <summary>
    /// Property enabler for ElementInfoDialog objects: GetProperties wraps a dialog in one instance
    /// of ElementInfoDialogPropertiesClass, and the delegates below read and write its values.
    /// </summary>
    public class ElementInfoDialogPropertyEnabler : BaseObjectPropertyEnabler
        {
        // Organize By options
        private enum OrganizeByType
            {
            /// <summary>
            /// These numeric values, 0 to 5, are what the OrganizeBy int property stores and offers
            /// as its choices, so 0 (Type) doubles as the fallback value in GetIntDelegate.
            /// </summary>
            Type,
            Name,
            Level,
            Color,
            Style,
            Weight
            };

        /// <summary>
        /// Pairs a choice value with the string passed to ApplyOrganizeBy, which is also used as
        /// the localization key for the choice label.
        /// </summary>
        private class OrganizeBy
            {
            private OrganizeByType m_type;
            private string m_propertyName;

            public OrganizeBy (OrganizeByType typeIn, string propertyNameIn)
                {
                m_type = typeIn;
                m_propertyName = propertyNameIn;
                }

            // Type
            public OrganizeByType Type
                {
                get { return m_type; }
                }
            // PropertyName
            public string PropertyName
                {
                get { return m_propertyName; }
                }
            }

        /// <summary>
        /// These strings serve both as EC property names and as the property data handed to the
        /// accessors, which compare against them to decide what to read or write.
        /// </summary>
        public static string ORGANIZE_BY = "OrganizeBy";
        public static string LAYOUT = "Layout";
        public static string BROWSE = "Browse";
        public static string BROWSELAYOUT = "BrowseLayout";
        public static string PROPERTYGRID = "PropertyGrid";

        /// <summary>
        /// Array order sets the order of the choices in the list, and both directions of the
        /// value-to-name mapping scan it linearly, stopping at the first match.
        /// </summary>
        private static OrganizeBy[] s_organizeByArray =
            {
            new OrganizeBy (OrganizeByType.Type, ElementInfoDialog.ORGANIZE_BY_TYPE),
            new OrganizeBy (OrganizeByType.Name, DgnProvider.PROPERTY_NAME),
            new OrganizeBy (OrganizeByType.Level, DgnProvider.PROPERTY_LEVEL),
            new OrganizeBy (OrganizeByType.Color, DgnProvider.PROPERTY_COLOR),
            new OrganizeBy (OrganizeByType.Style, DgnProvider.PROPERTY_STYLE),
            new OrganizeBy (OrganizeByType.Weight, DgnProvider.PROPERTY_WEIGHT),
            };

        /// <summary>
        /// Built on first read of Schema and reused afterwards.
        /// </summary>
        private IECSchema               m_schema;
        /// <summary>
        /// Both classes are built lazily by their properties and then cached, so their property
        /// lists reflect the state at first access.
        /// </summary>
        private LightweightClass        m_elementInfoDialogPropertiesClass;
        private LightweightClass        m_providersDataStructClass;
        /// <summary>
        /// One accessor type per value kind serves every property of that kind, and the
        /// property-name string passed as property data tells them apart.
        /// </summary>
        private LightweightInt32Type    m_int;
        private LightweightBooleanType  m_boolean;
        
        /// <summary>
        /// The constructor.
        /// </summary>
        public ElementInfoDialogPropertyEnabler () : base ("ElementInfoDialogPropertyEnabler", ElementInfo.Get().GetLocalizedString ("Element Info Dialog Settings"))
            {
            // Binds the shared accessors to the four delegates below before any property is
            // created, because the property definitions reference m_int and m_boolean.
            m_int = new LightweightInt32Type (new LightweightInt32Type.ValueDelegate (GetIntDelegate), new LightweightInt32Type.SetDelegate (SetIntDelegate));
            m_boolean = new LightweightBooleanType (new LightweightBooleanType.ValueDelegate (GetBooleanDelegate), new LightweightBooleanType.SetDelegate (SetBooleanDelegate));
            }
        /// <summary>
        /// Maps the dialog's current organize-by name back to its choice value. For example, a
        /// dialog organized by DgnProvider.PROPERTY_LEVEL yields 2, while a null or unrecognised
        /// name yields 0. A BrowseLayout request returns the layout cast to int, and a missing
        /// dialog or name also returns 0.
        /// </summary>
        private int GetIntDelegate (object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn)
            {
            string propName;
            ElementInfoDialog elementInfoDialog;
            OrganizeBy organizeBy;
            propName = propertyDataIn as string;
            elementInfoDialog = instanceDataIn as ElementInfoDialog;
            if ((null != propName) && (null != elementInfoDialog))
                {
                if (propName.Equals (ElementInfoDialogPropertyEnabler.ORGANIZE_BY))
                    {
                    string organizeByName = elementInfoDialog.OrganizeBy;
                    
                    // Checked first because Equals is called on organizeByName in the loop.
                    if (null == organizeByName)
                        {
                        return 0;
                        }

                    for (int i = 0, count = s_organizeByArray.Length; i < count; ++i)
                        {
                        organizeBy = s_organizeByArray[i];
                        if (organizeByName.Equals (organizeBy.PropertyName))
                            {
                            return (int) organizeBy.Type;
                            }
                        }

                    return 0;
                    }
                if (propName.Equals (ElementInfoDialogPropertyEnabler.BROWSELAYOUT))
                    {
                    return (int)elementInfoDialog.DialogBrowseLayout;
                    }
                else
                    {
                    return -1; // should not get here
                    }
                }
            return 0;
            }
        /// <summary>
        /// Reverse of GetIntDelegate. For example, a value of 3 matches Color and calls
        /// ApplyOrganizeBy with DgnProvider.PROPERTY_COLOR, while a value with no matching entry
        /// changes nothing.
        /// </summary>
        private void SetIntDelegate (object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn, int valueIn)
            {
            string propName;
            ElementInfoDialog elementInfoDialog;

            propName = propertyDataIn as string;
            elementInfoDialog = instanceDataIn as ElementInfoDialog;
            if ((null != propName) && (null != elementInfoDialog))
                {
                if (propName.Equals (ElementInfoDialogPropertyEnabler.ORGANIZE_BY))
                    {
                    for (int i = 0, count = s_organizeByArray.Length; i < count; ++i)
                        {
                        OrganizeBy organizeBy = s_organizeByArray[i];
                        
                        if (valueIn == (int) organizeBy.Type)
                            {
                            elementInfoDialog.ApplyOrganizeBy (organizeBy.PropertyName);
                            break;
                            }
                        }
                    }
                // Not an else-branch, but the two names differ, so at most one of the two
                // assignments runs for a given property.
                if (propName.Equals (ElementInfoDialogPropertyEnabler.BROWSELAYOUT))
                    {
                    // The incoming int is cast straight to the layout enum.
                    elementInfoDialog.DialogBrowseLayout = (DesignExplorerDialog.BrowseLayout)valueIn;
                    }
                }
            }
        /// <summary>
        /// PROPERTYGRID is checked before the provider lookup, so it takes precedence over a
        /// provider of the same name. Names matching neither read as false.
        /// </summary>
        private bool GetBooleanDelegate (object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn)
            {
            string propName;
            ElementInfoDialog elementInfoDialog;

            propName = propertyDataIn as string;
            elementInfoDialog = instanceDataIn as ElementInfoDialog;
            if ((null != propName) && (null != elementInfoDialog))
                {
                if (propName.Equals (ElementInfoDialogPropertyEnabler.PROPERTYGRID))
                    {
                    return elementInfoDialog.ShowPropertyGrid;
                    }
                
                // Try to get provider by name
                IProvider provider = elementInfoDialog.ProviderManager.GetProviderByName(propName);
                if (null != provider)
                    {
                    return provider.IsEnabled;
                    }
                }
            return false;
            }
        /// <summary>
        /// Enabling a provider only calls Enable, while disabling also sets Visible to false;
        /// enabling does not touch Visible.
        /// </summary>
        private void SetBooleanDelegate (object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn, bool valueIn)
            {
            string propName;
            ElementInfoDialog elementInfoDialog;

            propName = propertyDataIn as string;
            elementInfoDialog = instanceDataIn as ElementInfoDialog;
            if ((null != propName) && (null != elementInfoDialog))
                {
                if (propName.Equals (ElementInfoDialogPropertyEnabler.PROPERTYGRID))
                    {
                    elementInfoDialog.ShowPropertyGrid = valueIn;
                    }
                else
                    {
                    // Try to get provider by name
                    IProvider provider = elementInfoDialog.ProviderManager.GetProviderByName(propName);
                    if (null != provider)
                        {
                        if (valueIn)
                            {                                               
                            provider.Enable();
                            }
                        else
                            {
                            provider.Disable();
                            provider.Visible = false;
                            }
                        }
                    }                
                }
            }
        /// <summary>
        /// Adds the three settings to one "DialogSettings" category. The priorities 998, 995 and
        /// 994 order them as Browse, then OrganizeBy, then PropertyGrid. OrganizeBy is an int
        /// property with default 0, showing localized labels for the values taken from
        /// s_organizeByArray.
        /// </summary>
        private void FillDialogProperties (LightweightClass propertiesClassIn)
            {
            ElementInfo elementInfo = ElementInfo.Get();
            IECInstance categoryInstance = ECPropertyPane.CreateCategory ("DialogProperties", elementInfo.GetLocalizedString ("DialogSettings"), null, 100000, true);

            // With a null ProviderManager the lifted comparison is false, so Browse is added only
            // when there are at least two providers.
            if (ElementInfoDialog.Get().ProviderManager?.GetProviderCount() > 1)
                {
                propertiesClassIn.Add (LightweightPropertyHelper.CreateProperty (ElementInfoDialogPropertyEnabler.BROWSE, 
                    elementInfo.GetLocalizedString (ElementInfoDialogPropertyEnabler.BROWSE), ProvidersDataStruct,
                    ElementInfoDialogPropertyEnabler.BROWSE, 998, categoryInstance, false));
                }

            // Add Organize By options
            int organizeByCount = s_organizeByArray.Length;
            // Parallel arrays: entry i of organizeByIndex is the stored value, and entry i of
            // organizeByStrings is the label shown for it.
            int[] organizeByIndex = new int[organizeByCount];
            string[] organizeByStrings = new string[organizeByCount];
            for (int i = 0; i < organizeByCount; ++i)
                {
                OrganizeBy organizeBy = s_organizeByArray[i];
                organizeByIndex[i] = (int) organizeBy.Type;
                organizeByStrings[i] = elementInfo.GetLocalizedString (organizeBy.PropertyName);
                }
                
            propertiesClassIn.Add (LightweightPropertyHelper.CreateIntProperty (ElementInfoDialogPropertyEnabler.ORGANIZE_BY, 
                elementInfo.GetLocalizedString (ElementInfoDialogPropertyEnabler.ORGANIZE_BY), 
                m_int, 
                ElementInfoDialogPropertyEnabler.ORGANIZE_BY, 
                995, categoryInstance, 0, false, organizeByStrings, organizeByIndex));

            // Add Show Property Grid toggle
            propertiesClassIn.Add (LightweightPropertyHelper.CreateBooleanProperty (ElementInfoDialogPropertyEnabler.PROPERTYGRID, 
                        elementInfo.GetLocalizedString (ElementInfoDialogPropertyEnabler.PROPERTYGRID),
                        m_boolean, ElementInfoDialogPropertyEnabler.PROPERTYGRID, 994, categoryInstance, false, "Show", "Hide"));             
            }
        /// <summary>
        /// Builds a struct class with one Yes/No boolean per provider on first access. Each
        /// provider's Name is both the property name and the property data, so the boolean
        /// delegates can find it through GetProviderByName. Providers added after that first access
        /// are not included.
        /// </summary>
        private LightweightClass ProvidersDataStruct
            {
            get 
                {
                if (null == m_providersDataStructClass)
                    {
                    m_providersDataStructClass = new LightweightClass ("ElementInfoProviders", true);

                    int      order;
                    IProvider provider;
                    ElementInfo elementInfo = ElementInfo.Get();

                    IECInstance categoryInstance = ECPropertyPane.CreateCategory ("ElementInfoProvidersCategory", elementInfo.GetLocalizedString ("DialogSettings"), null, 100000, true);
                    ProviderManager providerManager = ElementInfoDialog.Get().ProviderManager;
                    // A null ProviderManager leaves the struct with no properties.
                    int providerCount = null != providerManager ? providerManager.GetProviderCount() : 0;
                    for (int i = 0; i < providerCount; ++i)
                        {
                        provider = providerManager.GetProvider (i);
                        // Gives providers descending priority by position: the first gets 994, the
                        // second 993, and so on.
                        order = 994 - i;
                        m_providersDataStructClass.Add (LightweightPropertyHelper.CreateBooleanProperty (provider.Name, provider.LocalizedName, 
                                m_boolean, provider.Name, order, categoryInstance, false, "Yes", "No"));
                        }
                    }
                return m_providersDataStructClass;
                }
            }
        #region IPropertyEnabler member functions

        /// <summary>
        /// The schema is created once with the properties class added. Reading it therefore runs
        /// FillDialogProperties, which calls ElementInfoDialog.Get().
        /// </summary>
        public override IECSchema Schema 
            {
            get
                {
                if (null == m_schema)
                    {
                    m_schema = new ECSchema ("ElementInfoDialogSchema", 1, 0, "elementinfodialog");
                    m_schema.AddClass (ElementInfoDialogPropertiesClass);
                    }

                return m_schema;
                }
            }
        /// <summary>
        /// Any source that is not an ElementInfoDialog gets NoProperties. Otherwise exactly one
        /// instance, created from the dialog, is added to the output list.
        /// </summary>
        public override PropertyStatus GetProperties (ECInstanceList propertyListOut, object sourceObjectIn)
            {
            ElementInfoDialog elementInfoDialog = sourceObjectIn as ElementInfoDialog;
            if (null == elementInfoDialog)
                {
                return PropertyStatus.NoProperties;
                }

            propertyListOut.Add (ElementInfoDialogPropertiesClass.CreateInstance (elementInfoDialog));

            return PropertyStatus.Success;
            }
        /// <summary>
        /// Returns null for every class and access string.
        /// </summary>
        public override object EvaluateProperty (string classNameIn, string accessStringIn, object sourceObjIn)
            {
            return null;
            }
        /// <summary>
        /// The field is assigned before FillDialogProperties runs, so any read during filling
        /// returns this same, partly filled class instead of building a second one.
        /// </summary>
        public LightweightClass ElementInfoDialogPropertiesClass
            {
            get
                {
                if (null == m_elementInfoDialogPropertiesClass)
                    {
                    LightweightClass classTemp = new LightweightClass ("ElementInfoDialogProperties", true);
                    m_elementInfoDialogPropertiesClass = classTemp;
                    FillDialogProperties (classTemp);
                    }

                return m_elementInfoDialogPropertiesClass;
                }
            }
        #endregion
        }

    /// <summary>
    /// Modal settings window that hosts a NavigatorPropertyGrid above OK and Cancel buttons.
    /// </summary>
    public class ElementInfoDialogPropDlg: Adapter
        {
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private NavigatorPropertyGrid m_propertyGrid;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// sawException is cleared only after every step succeeds. If InitializeComponent or
        /// AttachAsTopLevelForm throws, the finally block disposes the base form and the exception
        /// still propagates.
        /// </summary>
        public ElementInfoDialogPropDlg()
            {
            bool sawException = true;

            try
                {
                InitializeComponent();

                Modal = true;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                AttachAsTopLevelForm(ElementInfo.Get(), true, Text);
                sawException = false;
                }
            finally
                {
                if (sawException)
                    base.Dispose(true);
                }
            }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose (bool disposing)
            {
            // With disposing true, the components and the grid are released first and base.Dispose
            // runs in the finally block even if they throw. The grid field is nulled, so a
            // repeated call skips it.
            if (disposing)
                {
                try
                    {
                    if (components != null) 
                        {
                        components.Dispose();
                        }
                    if (null != m_propertyGrid)
                        {
                        m_propertyGrid.Dispose();
                        m_propertyGrid = null;
                        }
                    }
                finally
                    {
                    base.Dispose( disposing );
                    }
                return;
                }
            base.Dispose (disposing);
            }
        /// <summary>
        /// Builds the grid over an ElementInfo PropertyPane and lays out both buttons from
        /// resources. Setting DialogResult together with AcceptButton and CancelButton makes Enter
        /// and Esc act as OK and Cancel. MaximumSize caps the window at 278 by 363.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ElementInfoDialogPropDlg));
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_propertyGrid = new Bentley.DesignExplorer.NavigatorPropertyGrid(new Bentley.ElementInfo.PropertyPane(Bentley.Properties.PropertyManager.Instance.PropertyFilters, Bentley.Properties.PropertyManager.Instance.MenuProviders, "navigatorPropertyPane", true, true, true, "NavigatorPropGridState", 10));
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.m_okButton, "okButton");
            this.m_okButton.Name = "okButton";
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_okButton.Click += new System.EventHandler(this.ButtonHandler);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_cancelButton.Click += new System.EventHandler(this.ButtonHandler);
            // 
            // ElementInfoDialogPropDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.m_okButton;
            this.CancelButton = this.m_cancelButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MaximumSize = new System.Drawing.Size (278, 363);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_propertyGrid.WinformsControl);
            this.Name = "ElementInfoDialogPropDlg";
            this.ResumeLayout(false);
            }
        /// <summary>
        /// Callback handler for the buttons
        /// </summary>
        private void ButtonHandler (object sender, EventArgs e)
            {
            // Both buttons share this handler, and the clicked button's DialogResult is the result
            // the form reports.
            this.Close();
            }
        /// <summary>
        /// Repositions the buttons when the propgrid layout changes
        /// </summary>
        public void ClientSizeChangeHandler (object sender, EventArgs e)
            {
            // Sizes the window to the grid's preferred height plus two button heights, and puts
            // both buttons half a button height below the grid. For example, a grid height of 200
            // and a button height of 24 give a button top of 212 and a client height of 248, which
            // leaves 12 pixels below the buttons.
            GroupPanelContainer groupPanel = PropertyGrid.WinformsControl as GroupPanelContainer;

            // AutoSize is turned on before PreferredSize is read, and that reading drives all the
            // sizes below.
            groupPanel.AutoSize = true;
			Size preferedSize = groupPanel.PreferredSize;

            int topHeight = preferedSize.Height;

            int buttonHeight = m_okButton.Height;
            Point buttonPoint = m_okButton.Location;
            
            int newButtonTop = (int)(buttonHeight * 0.5 + topHeight);

            // The client height is set first: the buttons are not anchored to the top, so a resize
            // afterwards would move them again.
            Size size = ClientSize;
            this.ClientSize = new Size (size.Width, buttonHeight * 2 + topHeight);

            m_okButton.Location = new Point (buttonPoint.X, newButtonTop);

            buttonPoint = m_cancelButton.Location;
            m_cancelButton.Location = new Point (buttonPoint.X, newButtonTop);
            }
        /// <summary>
        /// Gives callers, and ClientSizeChangeHandler itself, access to the hosted grid and its
        /// WinForms control.
        /// </summary>
        public NavigatorPropertyGrid PropertyGrid
            {
            get { return m_propertyGrid; }
            }
        }
    }
