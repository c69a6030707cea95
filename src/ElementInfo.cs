using System;
using System.Resources;

using Bentley.Properties;

namespace Bentley.ElementInfo
{
    /// <summary>
    /// The add-in. The host creates it with its descriptor and calls Run, which keeps the instance
    /// that Get hands out to the key-ins and dialogs.
    /// </summary>
    public sealed class ElementInfo : Bentley.MicroStation.AddIn
    {
        private static ElementInfo s_elementInfo = null;
        private static ResourceManager s_strings = new ResourceManager(typeof(ElementInfo));

        public ElementInfo(IntPtr mdlDescIn) : base(mdlDescIn)
        {
        }

        protected override int Run(String[] commandLineIn)
        {
            s_elementInfo = this;
            return 0;
        }

        public static ElementInfo Get()
        {
            return s_elementInfo;
        }

        public String GetLocalizedString(String keyIn)
        {
            return s_strings.GetString(keyIn);
        }

        /// <summary>
        /// Creates the add-in's own property pane, which handles undo for element edits, over the
        /// host's property filters and menu providers.
        /// </summary>
        public PropertyPane GetPropertyPane(String stateFileNameIn)
        {
            return new PropertyPane(PropertyManager.Instance.PropertyFilters, PropertyManager.Instance.MenuProviders,
                "navigatorPropertyPane", true, true, true, stateFileNameIn, 10);
        }
    }
}
