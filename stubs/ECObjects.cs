// Stand-in for the CAD host's property objects and property grid: lightweight classes whose values read
// and write through delegates, instances of them, and a grid with an editor a property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Lightweight;
using Bentley.ECObjects.UI;
using Bentley.DesignExplorer;
using Bentley.Internal.MicroStation;
using Bentley.UI.Controls.WinForms.GroupPanel;

namespace Bentley.ECObjects.Schema
{
    public interface IECSchema
    {
        void AddClass(LightweightClass classIn);
    }

    public class ECSchema : IECSchema
    {
        /// <summary>
        /// This stub keeps only the schema's name and drops the major and minor version and the
        /// prefix, unlike the library's ECSchema, which keeps its version numbers and namespace
        /// prefix.
        /// </summary>
        public ECSchema(string nameIn, int versionMajorIn, int versionMinorIn, string prefixIn) { Name = nameIn; }

        public string Name { get; }
        public List<LightweightClass> Classes { get; } = new List<LightweightClass>();

        public void AddClass(LightweightClass classIn) => Classes.Add(classIn);
    }
}

namespace Bentley.ECObjects.Lightweight
{
    /// <summary>A property: how to read and write it, where it shows, and its choices.</summary>
    public class LightweightProperty
    {
        private Func<object, object, IECPropertyValue, object> m_get;
        private Action<object, object, IECPropertyValue, object> m_set;

        public LightweightProperty(string nameIn, string labelIn, object propertyDataIn, int priorityIn, IECInstance categoryIn,
            bool readOnlyIn, Type valueTypeIn, Func<object, object, IECPropertyValue, object> getIn,
            Action<object, object, IECPropertyValue, object> setIn)
        {
            Name = nameIn;
            Label = labelIn;
            PropertyData = propertyDataIn;
            Priority = priorityIn;
            Category = (ECCategory)categoryIn;
            ReadOnly = readOnlyIn;
            ValueType = valueTypeIn;
            m_get = getIn;
            m_set = setIn;
        }

        public string Name { get; }
        public string Label { get; }
        public object PropertyData { get; }
        public int Priority { get; }
        public ECCategory Category { get; }
        public bool ReadOnly { get; }
        public Type ValueType { get; }
        public string[] ChoiceLabels { get; set; }
        public object[] ChoiceValues { get; set; }
        public LightweightClass StructClass { get; set; }

        internal object GetValue(object instanceDataIn, IECPropertyValue valueIn) => m_get?.Invoke(instanceDataIn, PropertyData, valueIn);
        internal void SetValue(object instanceDataIn, IECPropertyValue valueIn, object newValueIn) => m_set?.Invoke(instanceDataIn, PropertyData, valueIn, newValueIn);
    }

    public class LightweightClass
    {
        public LightweightClass(string nameIn, bool isDomainClassIn) { Name = nameIn; }

        public string Name { get; }
        public List<LightweightProperty> Properties { get; } = new List<LightweightProperty>();

        public void Add(LightweightProperty propertyIn) => Properties.Add(propertyIn);

        public IECInstance CreateInstance(object instanceDataIn) => new ECInstance(this, instanceDataIn);
    }

    public class LightweightInt32Type
    {
        public delegate int ValueDelegate(object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn);
        public delegate void SetDelegate(object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn, int valueIn);

        public LightweightInt32Type(ValueDelegate getIn, SetDelegate setIn) { Get = getIn; Set = setIn; }

        internal ValueDelegate Get { get; }
        internal SetDelegate Set { get; }
    }

    public class LightweightBooleanType
    {
        public delegate bool ValueDelegate(object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn);
        public delegate void SetDelegate(object instanceDataIn, object propertyDataIn, int arrayIndexIn, IECPropertyValue propValIn, bool valueIn);

        public LightweightBooleanType(ValueDelegate getIn, SetDelegate setIn) { Get = getIn; Set = setIn; }

        internal ValueDelegate Get { get; }
        internal SetDelegate Set { get; }
    }

    public static class LightweightPropertyHelper
    {
        /// <summary>A struct property: its rows are the properties of the struct class.</summary>
        public static LightweightProperty CreateProperty(string nameIn, string labelIn, LightweightClass structClassIn,
            object propertyDataIn, int priorityIn, IECInstance categoryIn, bool readOnlyIn) =>
            new LightweightProperty(nameIn, labelIn, propertyDataIn, priorityIn, categoryIn, readOnlyIn, null, null, null) { StructClass = structClassIn };

        /// <summary>An int property chosen from a list: each label stands for the value at its index.</summary>
        public static LightweightProperty CreateIntProperty(string nameIn, string labelIn, LightweightInt32Type typeIn,
            object propertyDataIn, int priorityIn, IECInstance categoryIn, int arrayIndexIn, bool readOnlyIn,
            string[] choiceLabelsIn, int[] choiceValuesIn) =>
            new LightweightProperty(nameIn, labelIn, propertyDataIn, priorityIn, categoryIn, readOnlyIn, typeof(int),
                (data, property, value) => typeIn.Get(data, property, arrayIndexIn, value),
                (data, property, value, newValue) => typeIn.Set(data, property, arrayIndexIn, value, (int)newValue))
            { ChoiceLabels = choiceLabelsIn, ChoiceValues = choiceValuesIn?.Cast<object>().ToArray() };

        public static LightweightProperty CreateBooleanProperty(string nameIn, string labelIn, LightweightBooleanType typeIn,
            object propertyDataIn, int priorityIn, IECInstance categoryIn, bool readOnlyIn, string trueLabelIn, string falseLabelIn) =>
            new LightweightProperty(nameIn, labelIn, propertyDataIn, priorityIn, categoryIn, readOnlyIn, typeof(bool),
                (data, property, value) => typeIn.Get(data, property, 0, value),
                (data, property, value, newValue) => typeIn.Set(data, property, 0, value, (bool)newValue))
            { ChoiceLabels = new[] { trueLabelIn, falseLabelIn }, ChoiceValues = new object[] { true, false } };
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECInstance
    {
        object ReferenceObject { get; }
        IList<IECPropertyValue> Values { get; }
    }

    public interface IECPropertyValue
    {
        IECInstance Instance { get; }
        LightweightProperty Property { get; }
        object Value { get; set; }
        IList<IECPropertyValue> Children { get; }
    }

    public class ECInstanceList : List<IECInstance>
    {
    }

    public class ECInstanceListSet : List<ECInstanceList>
    {
    }

    /// <summary>A category of rows in a property grid.</summary>
    public class ECCategory : IECInstance
    {
        public ECCategory(string nameIn, string labelIn, int priorityIn, bool expandIn)
        {
            Name = nameIn;
            Label = labelIn;
            Priority = priorityIn;
            Expand = expandIn;
        }

        public string Name { get; }
        public string Label { get; }
        public int Priority { get; }
        public bool Expand { get; }
        public object ReferenceObject => null;
        public IList<IECPropertyValue> Values { get; } = new List<IECPropertyValue>();
    }

    /// <summary>An instance of a lightweight class over an object, or a copy that keeps its values.</summary>
    public class ECInstance : IECInstance
    {
        public ECInstance(LightweightClass classIn, object referenceObjectIn)
        {
            ReferenceObject = referenceObjectIn;
            Values = classIn.Properties.Select(property => (IECPropertyValue)new ECPropertyValue(this, property, null)).ToList();
        }

        internal ECInstance(IECInstance originalIn)
        {
            ReferenceObject = originalIn.ReferenceObject;
            Values = originalIn.Values.Select(value => (IECPropertyValue)new ECPropertyValue(this, value.Property, value)).ToList();
        }

        public object ReferenceObject { get; }
        public IList<IECPropertyValue> Values { get; }
    }

    public class ECPropertyValue : IECPropertyValue
    {
        private bool m_isCopy;
        private object m_storedValue;

        /// <summary>A live value, or with an original, a copy that keeps the original's value.</summary>
        public ECPropertyValue(IECInstance instanceIn, LightweightProperty propertyIn, IECPropertyValue originalIn)
        {
            Instance = instanceIn;
            Property = propertyIn;
            m_isCopy = null != originalIn;
            m_storedValue = originalIn?.Value;
            Children = null == propertyIn.StructClass ? new List<IECPropertyValue>() : propertyIn.StructClass.Properties
                .Select((member, i) => (IECPropertyValue)new ECPropertyValue(instanceIn, member, originalIn?.Children[i])).ToList();
        }

        public IECInstance Instance { get; }
        public LightweightProperty Property { get; }
        public IList<IECPropertyValue> Children { get; }

        public object Value
        {
            get { return m_isCopy ? m_storedValue : Property.GetValue(Instance.ReferenceObject, this); }
            set
            {
                if (m_isCopy)
                    m_storedValue = value;
                else
                    Property.SetValue(Instance.ReferenceObject, this, value);
            }
        }
    }
}

namespace Bentley.ECObjects.UI
{
    public class ECFilterList : List<object>
    {
    }

    public class ECMenuProviderList : List<object>
    {
    }

    public class ECEnumerablePropertyDescriptor : IEnumerable
    {
        private IEnumerable<IECPropertyValue> m_values;

        public ECEnumerablePropertyDescriptor(IEnumerable<IECPropertyValue> valuesIn) { m_values = valuesIn; }

        public IEnumerator GetEnumerator() => m_values.GetEnumerator();
    }

    public class ECMultiInstanceChangeEventArgs : EventArgs
    {
        public ECMultiInstanceChangeEventArgs(ECEnumerablePropertyDescriptor descriptorIn) { ChangePropDescr = descriptorIn; }

        public ECEnumerablePropertyDescriptor ChangePropDescr { get; }
    }

    /// <summary>The pane behind a property grid: it is told before and after each edit.</summary>
    public class ECPropertyPane
    {
        public ECPropertyPane(object hostIn, ECFilterList filterListIn, ECMenuProviderList menuProviderListIn, string requestorIn,
            bool showNullPropertiesIn, bool handleArrayCountChangesIn, bool handleRefreshReloadChangesIn, string stateFileNameIn,
            int refreshTimeoutIn)
        {
        }

        public virtual void BeforePropertyChangeEventHandler(object sender, ECMultiInstanceChangeEventArgs args)
        {
        }

        public virtual void AfterPropertyChangeEventHandler(object sender, ECMultiInstanceChangeEventArgs args)
        {
        }

        public static IECInstance CreateCategory(string nameIn, string labelIn, string descriptionIn, int priorityIn, bool expandIn) =>
            new ECCategory(nameIn, labelIn, priorityIn, expandIn);
    }
}

namespace Bentley.DesignExplorer
{
    /// <summary>
    /// Shows the values of its instances in group panels, a category a group and an editor a property. An
    /// edit calls the pane's before handler, sets the value, then calls the after handler.
    /// </summary>
    public class NavigatorPropertyGrid : IDisposable
    {
        private ECPropertyPane m_pane;
        private GroupPanelContainer m_container = new GroupPanelContainer();

        public NavigatorPropertyGrid(ECPropertyPane paneIn) { m_pane = paneIn; }

        public ECInstanceListSet InstanceListSet { get; set; }
        public Control WinformsControl => m_container;

        public void Reload()
        {
            m_container.Controls.Clear();
            IEnumerable<IECPropertyValue> values = (InstanceListSet ?? new ECInstanceListSet())
                .SelectMany(list => list).SelectMany(instance => instance.Values);
            foreach (var category in values.GroupBy(value => value.Property.Category).OrderByDescending(group => group.Key.Priority))
            {
                GroupPanel group = new GroupPanel(category.Key.Label, category.Key.Expand);
                m_container.Controls.Add(group);
                group.BringToFront();
                foreach (IECPropertyValue value in category.OrderByDescending(value => value.Property.Priority))
                    AddRows(group, value, "");
            }
            m_container.RequestParentResize();
        }

        public void Clear()
        {
            InstanceListSet = null;
            Reload();
        }

        public void Dispose() => m_container.Dispose();

        private void AddRows(GroupPanel groupIn, IECPropertyValue valueIn, string indentIn)
        {
            if (null == valueIn.Property.StructClass)
            {
                groupIn.AddRow(indentIn + valueIn.Property.Label, CreateEditor(valueIn));
                return;
            }
            groupIn.AddRow(indentIn + valueIn.Property.Label, new Label());
            foreach (IECPropertyValue child in valueIn.Children)
                AddRows(groupIn, child, indentIn + "    ");
        }

        private Control CreateEditor(IECPropertyValue valueIn)
        {
            LightweightProperty property = valueIn.Property;
            Control editor;
            if (null != property.ChoiceLabels)
            {
                ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(property.ChoiceLabels);
                combo.SelectedIndex = Array.IndexOf(property.ChoiceValues, valueIn.Value);
                combo.SelectedIndexChanged += (sender, args) => Change(valueIn, property.ChoiceValues[combo.SelectedIndex]);
                editor = combo;
            }
            else if (typeof(int) == property.ValueType)
            {
                NumericUpDown number = new NumericUpDown { Minimum = int.MinValue, Maximum = int.MaxValue, Value = (int)valueIn.Value };
                number.ValueChanged += (sender, args) => Change(valueIn, (int)number.Value);
                editor = number;
            }
            else
            {
                TextBox text = new TextBox { Text = Convert.ToString(valueIn.Value) };
                text.Validated += (sender, args) =>
                {
                    if (text.Text != Convert.ToString(valueIn.Value))
                        Change(valueIn, text.Text);
                };
                editor = text;
            }
            editor.Name = property.Name;
            editor.Enabled = !property.ReadOnly;
            return editor;
        }

        private void Change(IECPropertyValue valueIn, object newValueIn)
        {
            ECMultiInstanceChangeEventArgs args = new ECMultiInstanceChangeEventArgs(new ECEnumerablePropertyDescriptor(new[] { valueIn }));
            m_pane.BeforePropertyChangeEventHandler(this, args);
            valueIn.Value = newValueIn;
            m_pane.AfterPropertyChangeEventHandler(this, args);
        }
    }
}

namespace Bentley.Properties
{
    public enum PropertyStatus { Success, NoProperties }

    public delegate void ElementListChangedHandler(object sender, EventArgs args);

    public interface IElementListProvider
    {
        event ElementListChangedHandler ElementListChanged;
    }

    public abstract class BaseObjectPropertyEnabler
    {
        protected BaseObjectPropertyEnabler(string nameIn, string displayLabelIn)
        {
            Name = nameIn;
            DisplayLabel = displayLabelIn;
        }

        public string Name { get; }
        public string DisplayLabel { get; }

        public abstract Bentley.ECObjects.Schema.IECSchema Schema { get; }
        public abstract PropertyStatus GetProperties(ECInstanceList propertyListOut, object sourceObjectIn);
        public abstract object EvaluateProperty(string classNameIn, string accessStringIn, object sourceObjIn);
    }

    public class PropertyManager
    {
        public static PropertyManager Instance { get; } = new PropertyManager();

        public ECFilterList PropertyFilters { get; } = new ECFilterList();
        public ECMenuProviderList MenuProviders { get; } = new ECMenuProviderList();

        /// <summary>A copy of every value of the set, to put back with AcceptModalCopy.</summary>
        public static ECInstanceListSet MakeModalCopy(ECInstanceListSet setIn)
        {
            ECInstanceListSet copy = new ECInstanceListSet();
            foreach (ECInstanceList list in setIn)
            {
                ECInstanceList listCopy = new ECInstanceList();
                listCopy.AddRange(list.Select(instance => (IECInstance)new ECInstance(instance)));
                copy.Add(listCopy);
            }
            return copy;
        }

        /// <summary>Writes the values of the copy back into the set's instances.</summary>
        public static void AcceptModalCopy(ECInstanceListSet setIn, ECInstanceListSet copyIn)
        {
            for (int i = 0; i < setIn.Count; ++i)
                for (int j = 0; j < setIn[i].Count; ++j)
                    WriteBack(setIn[i][j].Values, copyIn[i][j].Values);
        }

        private static void WriteBack(IList<IECPropertyValue> valuesIn, IList<IECPropertyValue> copiesIn)
        {
            for (int i = 0; i < valuesIn.Count; ++i)
            {
                if (null == valuesIn[i].Property.StructClass)
                    valuesIn[i].Value = copiesIn[i].Value;
                WriteBack(valuesIn[i].Children, copiesIn[i].Children);
            }
        }
    }

    /// <summary>A property pane that shows one element, in a grid of its own.</summary>
    public class ElementPropertyPane : ECPropertyPane
    {
        private NavigatorPropertyGrid m_grid;

        public ElementPropertyPane(IElementListProvider listProviderIn)
            : base(null, PropertyManager.Instance.PropertyFilters, PropertyManager.Instance.MenuProviders, "elementPropertyPane",
                false, false, false, null, 0)
        {
            m_grid = new NavigatorPropertyGrid(this);
        }

        public Control WinformsControl => m_grid.WinformsControl;

        public unsafe void ShowElement(Bentley.Ustn.IElementRef* elementRefIn, Bentley.Ustn.DgnModelRef* modelRefIn)
        {
            ECInstanceList list = new ECInstanceList();
            list.Add(DesignFile.Current.FindElement(elementRefIn->ElementId).CreateInstance());
            m_grid.InstanceListSet = new ECInstanceListSet { list };
            m_grid.Reload();
        }
    }
}
