using System;
using System.Windows.Forms;

using Bentley.DesignExplorer;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.UI.Controls.WinForms.GroupPanel;
using Bentley.Windowing;
using Bentley.MicroStation.WinForms;
using Bentley.UI.Controls.WinForms;
using Bentley.ECObjects.Instance;
using Bentley.PowerPlatform.FeatureAspects;

namespace Bentley.ElementInfo
{
    /// <summary>
    /// Static entry points for the key-ins. Each handler receives the key-in argument string and
    /// works on the single dialog instance that ElementInfoDialog.Get creates on first use.
    /// </summary>
    public class Keyins
    {
        /// <summary>
        /// The dialog is rebuilt after the organize setting changes, so that an open panel shows
        /// the new grouping straight away.
        /// </summary>
        private static void OrganizeBy(String propertyNameIn, NavigatorOrganizeStyle organizeStyleIn)
        {
            ElementInfoDialog eid;

            eid = ElementInfoDialog.Get();
            eid.ApplyOrganizeBy(propertyNameIn, organizeStyleIn);
            eid.BuildAndShowDialog(null, false);
        }

        /// <summary>
        /// Looks up the named provider and swaps in its selection provider. When that provider is
        /// already the current one, only focus is requested, so the tree is not rebuilt. Nothing
        /// happens when no provider has the name or it returns no selection provider.
        /// </summary>
        private static void ShowSelectedNodes(string stringIn, Boolean grabFocus)
        {
            ElementInfo ei;
            ElementInfoDialog eid;
            IProvider provider;
            INavigatorTreeProvider navigatorProvider;

            ei = ElementInfo.Get();

            navigatorProvider = Bentley.DesignExplorer.DesignExplorer.Get().ProviderManager.GetProviderByName(stringIn) as INavigatorTreeProvider;
            if (null != navigatorProvider)
            {
                provider = navigatorProvider.GetSelectionProvider(ei, ei);

                if (null != provider)
                {
                    eid = ElementInfoDialog.Get();
                    // Reference comparison. A provider that returns a new object on each call will
                    // always take the rebuild path.
                    if (provider == eid.CurrentSelectionProvider)
                    {
                        eid.Focus();
                    }
                    else
                    {
                        eid.CurrentSelectionProvider = provider;
                        eid.BuildAndShowDialog(stringIn, false, grabFocus);
                    }
                }
            }
        }

        public static void ResetToSelectionTool()
        {
            NativeMethods.mdlState_startDefaultCommand();
        }

        /// <summary>
        /// DialogOpen and DialogInit both call with toggle off, so an open panel is refreshed
        /// rather than closed.
        /// </summary>
        public static void DialogOpen(String stringIn)
        {
            ElementInfoDialog eid;

            eid = ElementInfoDialog.Get();
            eid.BuildAndShowDialog(null, false);
        }

        public static void DialogToggle(String stringIn)
        {
            ElementInfoDialog eid;
            eid = ElementInfoDialog.Get();
            // Passing true means an already open panel is restored, expanded, collapsed or closed
            // according to its state instead of being rebuilt.
            eid.BuildAndShowDialog(null, true);
        }

        public static void DialogInit(String stringIn)
        {
            ElementInfoDialog eid;
            eid = ElementInfoDialog.Get();
            eid.BuildAndShowDialog(null, false);
        }

        public static void DialogProperties(String stringIn)
        {
            ElementInfoDialog.DialogPropertiesAction(null);
        }

        public static void DialogClose(String stringIn)
        {
            ElementInfoDialog eid;
            eid = ElementInfoDialog.Get();
            eid.DoCloseIfOpen();
        }

        public static void OrganizeByType(String stringIn)
        {
            // Type and name group by property value, while level, colour, style and weight group
            // by sequence. This matches the one-argument ApplyOrganizeBy overload in the dialog.
            OrganizeBy(ElementInfoDialog.ORGANIZE_BY_TYPE, NavigatorOrganizeStyle.ByProperty);
        }

        public static void OrganizeByName(String stringIn)
        {
            OrganizeBy(DgnProvider.PROPERTY_NAME, NavigatorOrganizeStyle.ByProperty);
        }

        public static void OrganizeByLevel(String stringIn)
        {
            OrganizeBy(DgnProvider.PROPERTY_LEVEL, NavigatorOrganizeStyle.BySequence);
        }

        public static void OrganizeByColor(String stringIn)
        {
            OrganizeBy(DgnProvider.PROPERTY_COLOR, NavigatorOrganizeStyle.BySequence);
        }

        public static void OrganizeByStyle(String stringIn)
        {
            OrganizeBy(DgnProvider.PROPERTY_STYLE, NavigatorOrganizeStyle.BySequence);
        }

        public static void OrganizeByWeight(String stringIn)
        {
            OrganizeBy(DgnProvider.PROPERTY_WEIGHT, NavigatorOrganizeStyle.BySequence);
        }

        public static void Browse(String stringIn)
        {
            // An empty or null argument does nothing. Otherwise every provider is disabled first,
            // so only the named one stays enabled.
            if (null != stringIn && 0 < stringIn.Length)
            {
                ElementInfoDialog eid;

                eid = ElementInfoDialog.Get();
                // only show data from the chosen provider
                eid.DisableAllProviders();
                eid.EnableProviderByName(stringIn);
                eid.BuildAndShowDialog(null, false);
            }
        }

        public static void BrowseSelection(String stringIn)
        {
            ElementInfo ei;
            ElementInfoDialog eid;
            NamedGroupSelectionProvider selectionProvider;

            // as it is an action, we shouldn't hint the user to do a selection to get into NSProvider 
            // unless we select a Named Selection on purpose... it is so we can get a provider anyway
            NativeMethods.mdlState_startDefaultCommand();

            ei = ElementInfo.Get();
            // This provider is built but never installed. The dialog is switched back to its
            // default selection provider instead.
            selectionProvider = new NamedGroupSelectionProvider(ei, "Selection", ei, stringIn);
            
            eid = ElementInfoDialog.Get();
            eid.CurrentSelectionProvider = eid.DefaultSelectionProvider;
            eid.BuildAndShowDialog(stringIn, false);
        }

        public static void BrowseAll(String stringIn)
        {
            ElementInfoDialog eid;

            eid = ElementInfoDialog.Get();
            eid.EnableAllProviders();
            eid.BuildAndShowDialog(null, false);
        }

        public static void ByElementId(String stringIn)
        {
            ElementInfo ei;
            ElementInfoDialog eid;
            // The trailing space is part of the prefix. For example, "SkipIfNotOpen 123" leaves
            // "123" after the Substring.
            String key = @"SkipIfNotOpen ";

            // if stringIn is not null, check for the key at the start of the string. 
            // if found and the dialog is not open, we do not need to do any work.
            if (!string.IsNullOrEmpty(stringIn) && stringIn.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                // With the prefix present and the panel hidden, the call returns before any
                // provider is created or the default command is started.
                if (!ElementInfoDialog.Get().IsDisplayed())
                    return;

                // keyin found but dialog is open! remove keyin prefix and re-add list.
                stringIn = stringIn.Substring(key.Length);
            }

            // as it is an action, we shouldn't hint the user to do a selection to get into LNProvider
            // unless we select a Locate Names on purpose... it is so we can get a provider anyway
            NativeMethods.mdlState_startDefaultCommand();

            ei = ElementInfo.Get();

            ElementIDSelectionProvider selectionProvider = new ElementIDSelectionProvider(ei, "Element IDs", ei, stringIn);
    
            eid = ElementInfoDialog.Get();
            eid.CurrentSelectionProvider = selectionProvider;
            eid.BuildAndShowDialog(stringIn, false);
        }

        public static void ByNamedGroup(String stringIn)
        {
            ElementInfo ei;
            ElementInfoDialog eid;

            // as it is an action, we shouldn't hint the user to do a selection to get into NSProvider 
            // unless we select a Named Selection on purpose... it is so we can get a provider anyway
            NativeMethods.mdlState_startDefaultCommand();

            ei = ElementInfo.Get();
            NamedGroupSelectionProvider selectionProvider = 
                new NamedGroupSelectionProvider(ei, "Named Groups", ei, stringIn);

            eid = ElementInfoDialog.Get();
            eid.CurrentSelectionProvider = selectionProvider;
            eid.BuildAndShowDialog(stringIn, false);
        }

        public static void BySavedView(String stringIn)
        {
            ElementInfo ei;
            ElementInfoDialog eid;
            ei = ElementInfo.Get();
            SavedViewSelectionProvider selectionProvider = new SavedViewSelectionProvider(ei, "Named Views", ei, stringIn);

            // Only the saved-view provider gets an ActionGenerator attached. The other providers
            // made here get none.
            ActionGenerator ag = new ActionGenerator();
            selectionProvider.ActionGeneratorManager.AddActionGenerator(ag);

            eid = ElementInfoDialog.Get();
            eid.CurrentSelectionProvider = selectionProvider;
            eid.BuildAndShowDialog(stringIn, false);
        }

        public static void BySelectedNodes(String stringIn)
        {
            ShowSelectedNodes(stringIn, true);
        }

        public static void SynchBySelectedNodes(String stringIn)
        {
            // The panel is not opened from a synchronising call. The sync only runs when the
            // dialog object and its docked window content both exist, and it does not take focus.
            if (ElementInfoDialog.IsDialogCreated())
            {
                ShowSelectedNodes(stringIn, false);
            }
        }

    }
}
