// Stand-in for the CAD host's explorer providers: each provider yields elements of the design file, and
// the provider manager holds them in order.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DesignExplorer.ElementExplorer;
using Bentley.Internal.MicroStation;
using Bentley.Internal.MicroStation.Elements;
using Bentley.MicroStation;

namespace Bentley.DesignExplorer
{
    /// <summary>
    /// Only a few of these types do any work. DesignExplorer is a single shared object whose
    /// manager starts out holding one navigator provider, and that provider hands back the same
    /// SelectionProvider on every call. The selection providers read the current design file each
    /// time Elements is read. The named group and saved view providers look up their ids once, when
    /// they are built; a missing name gives no ids. The element id provider turns each token that
    /// does not parse into id 0.
    /// </summary>
    public enum NavigatorOrganizeStyle { ByProperty, BySequence }

    public interface IProvider
    {
        string Name { get; }
        string LocalizedName { get; }
        bool IsEnabled { get; }
        bool Visible { get; set; }
        void Enable();
        void Disable();
        /// <summary>The elements that the provider yields now.</summary>
        IEnumerable<Element> Elements { get; }
    }

    public interface INavigatorTreeProvider : IProvider
    {
        IProvider GetSelectionProvider(AddIn addInIn, object ownerIn);
    }

    public class NavigatorNode
    {
    }

    public class Action
    {
    }

    public interface IActionGenerator
    {
        int GetActionList(NavigatorNode nodeIn, List<Action> actionArrayOut);
    }

    public class ActionGenerator : IActionGenerator
    {
        public virtual int GetActionList(NavigatorNode nodeIn, List<Action> actionArrayOut) => 0;
    }

    public class ActionGeneratorManager
    {
        public List<IActionGenerator> Generators { get; } = new List<IActionGenerator>();

        public void AddActionGenerator(IActionGenerator generatorIn) => Generators.Add(generatorIn);
    }

    public class ProviderManager
    {
        private List<IProvider> m_providers = new List<IProvider>();

        public int GetProviderCount() => m_providers.Count;
        public IProvider GetProvider(int indexIn) => m_providers[indexIn];
        public IProvider GetProviderByName(string nameIn) =>
            m_providers.FirstOrDefault(p => string.Equals(p.Name, nameIn, StringComparison.OrdinalIgnoreCase));
        public void AddProvider(IProvider providerIn) => m_providers.Add(providerIn);
        public void RemoveProvider(IProvider providerIn) => m_providers.Remove(providerIn);
    }

    /// <summary>The host's explorer: one navigator provider whose selected nodes are the selected elements.</summary>
    public class DesignExplorer
    {
        private static DesignExplorer s_designExplorer = new DesignExplorer();

        private DesignExplorer()
        {
            ProviderManager.AddProvider(new NavigatorProvider("Navigator"));
        }

        public static DesignExplorer Get() => s_designExplorer;

        public ProviderManager ProviderManager { get; } = new ProviderManager();

        private class NavigatorProvider : SelectionProvider, INavigatorTreeProvider
        {
            private IProvider m_selectionProvider;

            public NavigatorProvider(string nameIn) : base(null, nameIn, null) { }

            /// <summary>The same selection provider object on each call.</summary>
            public IProvider GetSelectionProvider(AddIn addInIn, object ownerIn) =>
                m_selectionProvider ?? (m_selectionProvider = new SelectionProvider(addInIn, Name, ownerIn));
        }
    }
}

namespace Bentley.DesignExplorer.ElementExplorer
{
    public static class DgnProvider
    {
        public static string PROPERTY_NAME = "Name";
        public static string PROPERTY_LEVEL = "Level";
        public static string PROPERTY_COLOR = "Color";
        public static string PROPERTY_STYLE = "Style";
        public static string PROPERTY_WEIGHT = "Weight";
    }

    public class ElementExplorer
    {
        private static ElementExplorer s_elementExplorer = new ElementExplorer();

        public static ElementExplorer Get() => s_elementExplorer;
    }

    /// <summary>Yields the selection set of the design file.</summary>
    public class SelectionProvider : IProvider
    {
        public SelectionProvider(AddIn addInIn, string nameIn, object ownerIn)
        {
            Name = nameIn;
        }

        public string Name { get; }
        public string LocalizedName => Name;
        public bool IsEnabled { get; private set; }
        public bool Visible { get; set; } = true;
        public bool DrillDownOnSelect { get; set; } = true;
        public ActionGeneratorManager ActionGeneratorManager { get; } = new ActionGeneratorManager();

        public void Enable() => IsEnabled = true;
        public void Disable() => IsEnabled = false;

        public virtual IEnumerable<Element> Elements => DesignFile.Current.SelectionSet.ToList();
    }

    /// <summary>Yields the elements of the named group that the string names.</summary>
    public class NamedGroupSelectionProvider : SelectionProvider
    {
        private long[] m_ids;

        public NamedGroupSelectionProvider(AddIn addInIn, string nameIn, object ownerIn, string groupNameIn)
            : this(addInIn, nameIn, ownerIn, groupNameIn, DesignFile.Current.NamedGroups)
        {
        }

        protected NamedGroupSelectionProvider(AddIn addInIn, string nameIn, object ownerIn, string groupNameIn,
            Dictionary<string, long[]> groupsIn) : base(addInIn, nameIn, ownerIn)
        {
            m_ids = groupsIn.TryGetValue(groupNameIn ?? "", out long[] ids) ? ids : new long[0];
        }

        public override IEnumerable<Element> Elements => DesignFile.Current.FindElements(m_ids);
    }

    /// <summary>Yields the elements of the saved view that the string names.</summary>
    public class SavedViewSelectionProvider : NamedGroupSelectionProvider
    {
        public SavedViewSelectionProvider(AddIn addInIn, string nameIn, object ownerIn, string viewNameIn)
            : base(addInIn, nameIn, ownerIn, viewNameIn, DesignFile.Current.SavedViews)
        {
        }
    }

    /// <summary>Yields the elements whose ids the string lists, separated by spaces or commas.</summary>
    public class ElementIDSelectionProvider : SelectionProvider
    {
        private long[] m_ids;

        public ElementIDSelectionProvider(AddIn addInIn, string nameIn, object ownerIn, string idsIn)
            : base(addInIn, nameIn, ownerIn)
        {
            m_ids = (idsIn ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => long.TryParse(id, out long value) ? value : 0).ToArray();
        }

        public override IEnumerable<Element> Elements => DesignFile.Current.FindElements(m_ids);
    }
}
