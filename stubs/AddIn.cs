// Stand-in for the CAD host: the add-in base class, the session, config variables, the design file and
// its elements. Plain behaviour only, enough for the add-in's code to run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Lightweight;
using Bentley.Internal.MicroStation.Elements;

namespace Bentley.MicroStation
{
    /// <summary>
    /// Base of an add-in. The host creates the subclass with its descriptor and calls Run.
    /// </summary>
    public abstract class AddIn
    {
        private IntPtr m_mdlDesc;

        public delegate void NewDesignFileEventHandler(AddIn senderIn, NewDesignFileEventArgs eventArgsIn);
        public delegate void SelectionChangedEventHandler(AddIn senderIn, SelectionChangedEventArgs eventArgsIn);

        public event NewDesignFileEventHandler NewDesignFileEvent;
        public event SelectionChangedEventHandler SelectionChangedEvent;

        public class NewDesignFileEventArgs : EventArgs
        {
            public enum When { AfterDesignFileOpen, BeforeDesignFileClose }

            public NewDesignFileEventArgs(When whenIn) { WhenCode = whenIn; }

            public When WhenCode { get; }
        }

        public class SelectionChangedEventArgs : EventArgs
        {
        }

        protected AddIn(IntPtr mdlDescIn)
        {
            m_mdlDesc = mdlDescIn;
        }

        protected abstract int Run(string[] commandLineIn);

        internal int Start(string[] commandLineIn) => Run(commandLineIn);

        public IntPtr GetMdlDescriptor() => m_mdlDesc;

        internal void RaiseNewDesignFile(NewDesignFileEventArgs.When whenIn) =>
            NewDesignFileEvent?.Invoke(this, new NewDesignFileEventArgs(whenIn));

        internal void RaiseSelectionChanged() => SelectionChangedEvent?.Invoke(this, new SelectionChangedEventArgs());

        /// <summary>
        /// Loads each assembly that the config variable lists (separated by ';') and creates each of
        /// its classes that carries the attribute.
        /// </summary>
        public static void LoadAssemblyListByConfigVar(string configVarIn, string taskIdIn, Type attributeTypeIn,
            bool ignoreErrorsIn, object contextIn)
        {
            string list = Bentley.Internal.MicroStation.Interop.MdlConfigVar.GetExpandedConfigVar(configVarIn);
            foreach (string path in list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (Type type in Assembly.LoadFrom(path.Trim()).GetTypes())
                {
                    if (type.IsDefined(attributeTypeIn, false))
                        Activator.CreateInstance(type);
                }
            }
        }
    }
}

namespace Bentley.Internal.MicroStation.Interop
{
    public static class MdlConfigVar
    {
        /// <summary>Config variables come from the environment; an unset one reads as empty.</summary>
        public static string GetExpandedConfigVar(string nameIn) =>
            Environment.ExpandEnvironmentVariables(Environment.GetEnvironmentVariable(nameIn) ?? "");
    }
}

namespace Bentley.Internal.MicroStation
{
    /// <summary>
    /// The host session: the current command and the undo marks. Each call prints one line.
    /// </summary>
    public class Session
    {
        public static Session Instance { get; } = new Session();

        public string CurrentCommandName { get; private set; }
        public List<string> UndoMarks { get; } = new List<string>();

        public void RestartCurrentCommand() => Console.WriteLine("Session: restart command " + CurrentCommandName);

        public void SetCurrentCommandName(string nameIn)
        {
            CurrentCommandName = nameIn;
            Console.WriteLine("Session: command name " + (nameIn ?? "(none)"));
        }

        public void SetUndoMark()
        {
            UndoMarks.Add(CurrentCommandName);
            Console.WriteLine("Session: undo mark " + CurrentCommandName);
        }

        public void ProcessDependencies() => Console.WriteLine("Session: dependencies processed");

        internal void StartDefaultCommand()
        {
            CurrentCommandName = "Element Selection";
            Console.WriteLine("Session: default command " + CurrentCommandName);
        }
    }

    /// <summary>
    /// The open design file, read from a text file: lines "element id type name level color style weight",
    /// "group name id..." and "view name id...". Holds the selection set and the snap hit.
    /// </summary>
    public class DesignFile
    {
        public static DesignFile Current { get; private set; } = new DesignFile();

        public List<Element> Elements { get; } = new List<Element>();
        public Dictionary<string, long[]> NamedGroups { get; } = new Dictionary<string, long[]>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long[]> SavedViews { get; } = new Dictionary<string, long[]>(StringComparer.OrdinalIgnoreCase);
        public List<Element> SelectionSet { get; } = new List<Element>();
        public Element SnapHit { get; set; }

        public static DesignFile Open(string pathIn)
        {
            DesignFile file = new DesignFile();
            foreach (string line in File.ReadAllLines(pathIn))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2 || words[0].StartsWith("#"))
                    continue;
                if ("element" == words[0])
                    file.Elements.Add(new Element(long.Parse(words[1]), words[2], words[3], int.Parse(words[4]), int.Parse(words[5]),
                        int.Parse(words[6]), int.Parse(words[7])));
                else
                    ("group" == words[0] ? file.NamedGroups : file.SavedViews)[words[1]] = words.Skip(2).Select(long.Parse).ToArray();
            }
            return Current = file;
        }

        public Element FindElement(long idIn) => Elements.FirstOrDefault(e => e.Id == idIn);

        public List<Element> FindElements(IEnumerable<long> idsIn) =>
            idsIn.Select(FindElement).Where(e => null != e).ToList();
    }
}

namespace Bentley.Internal.MicroStation.Elements
{
    /// <summary>
    /// An element of the design file: its id, its type and its properties by name. Its element
    /// reference lives in unmanaged memory, as the host's does.
    /// </summary>
    public unsafe class Element
    {
        private static LightweightClass s_class;
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Element(long idIn, string typeIn, string nameIn, int levelIn, int colorIn, int styleIn, int weightIn)
        {
            Id = idIn;
            m_values["Type"] = typeIn;
            m_values["Name"] = nameIn;
            m_values["Level"] = levelIn;
            m_values["Color"] = colorIn;
            m_values["Style"] = styleIn;
            m_values["Weight"] = weightIn;
            ElementRef = (Bentley.Ustn.IElementRef*)Marshal.AllocHGlobal(sizeof(Bentley.Ustn.IElementRef));
            ElementRef->ElementId = idIn;
        }

        public long Id { get; }
        public Bentley.Ustn.IElementRef* ElementRef { get; }

        public object this[string propertyNameIn]
        {
            get { m_values.TryGetValue(propertyNameIn, out object value); return value; }
            set { m_values[propertyNameIn] = value; }
        }

        public override string ToString() => string.Format("{0} {1} ({2})", this["Type"], this["Name"], Id);

        /// <summary>An instance whose values read and write this element's properties.</summary>
        public IECInstance CreateInstance()
        {
            if (null == s_class)
            {
                s_class = new LightweightClass("Element", false);
                IECInstance category = Bentley.ECObjects.UI.ECPropertyPane.CreateCategory("General", "General", null, 1000, true);
                int priority = 1000;
                foreach (string name in m_values.Keys)
                {
                    s_class.Add(new LightweightProperty(name, name, name, priority--, category, "Type" == name,
                        m_values[name].GetType(), (element, property, value) => ((Element)element)[(string)property],
                        (element, property, value, newValue) => ((Element)element)[(string)property] = newValue));
                }
            }
            return s_class.CreateInstance(this);
        }
    }
}
