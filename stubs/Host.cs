// Stand-in for the CAD host program: reads a design file, loads the add-in and calls Run, and shows one
// window with the element list and a key-in box. Key-ins are routed through the add-in's key-in table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.Internal.MicroStation;
using Bentley.Internal.MicroStation.Elements;
using Bentley.MicroStation;
using Bentley.Ustn;
using Bentley.Windowing;

public static class HostProgram
{
    private static Dictionary<string, MethodInfo> s_keyins = new Dictionary<string, MethodInfo>();

    public static AddIn AddIn { get; private set; }

    /// <summary>Host.exe designFile [add-in assembly name, ElementInfo by default]</summary>
    [STAThread]
    public static int Main(string[] args)
    {
        if (0 == args.Length)
        {
            Console.Error.WriteLine("usage: Host.exe designFile [addInAssembly]");
            return 2;
        }
        Start(args[0], 1 < args.Length ? args[1] : "ElementInfo");
        Application.Run(CreateMainForm());
        return 0;
    }

    /// <summary>Opens the design file, creates the add-in through its constructor, reads its key-in table and runs it.</summary>
    public static unsafe AddIn Start(string designFileIn, string addInNameIn)
    {
        DesignFile.Open(designFileIn);
        Assembly assembly = Assembly.Load(addInNameIn);
        Type type = assembly.GetTypes().First(t => typeof(AddIn).IsAssignableFrom(t) && !t.IsAbstract);
        AddIn = (AddIn)Activator.CreateInstance(type, (IntPtr)NativeMethods.Allocate<mdlDesc>());
        using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream("Keyins.txt")))
        {
            string line;
            while (null != (line = reader.ReadLine()))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (2 > words.Length)
                    continue;
                string handler = words[words.Length - 1];
                int dot = handler.LastIndexOf('.');
                s_keyins[string.Join(" ", words.Take(words.Length - 1)).ToUpperInvariant()] =
                    assembly.GetType(handler.Substring(0, dot), true).GetMethod(handler.Substring(dot + 1));
            }
        }
        AddIn.Start(new string[0]);
        return AddIn;
    }

    /// <summary>
    /// Finds the longest run of leading words in the key-in table, case ignored, and calls its handler
    /// with the rest of the line. An unknown key-in prints one line.
    /// </summary>
    public static bool Keyin(string lineIn)
    {
        string[] words = lineIn.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        for (int count = words.Length; count > 0; --count)
        {
            if (s_keyins.TryGetValue(string.Join(" ", words.Take(count)).ToUpperInvariant(), out MethodInfo handler))
            {
                handler.Invoke(null, new object[] { string.Join(" ", words.Skip(count)) });
                return true;
            }
        }
        Console.WriteLine("Unknown key-in: " + lineIn);
        return false;
    }

    /// <summary>
    /// The host window: selecting in the element list sets the selection set, the element under the
    /// mouse is the snap hit, Enter in the key-in box routes the line, and closing closes the design file.
    /// </summary>
    public static Form CreateMainForm()
    {
        Form form = new Form { Text = "Design file", Size = new System.Drawing.Size(400, 500), StartPosition = FormStartPosition.CenterScreen };
        ListBox list = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
        TextBox keyin = new TextBox { Dock = DockStyle.Bottom };
        list.Items.AddRange(DesignFile.Current.Elements.ToArray());
        list.SelectedIndexChanged += (sender, args) =>
        {
            DesignFile.Current.SelectionSet.Clear();
            DesignFile.Current.SelectionSet.AddRange(list.SelectedItems.Cast<Element>());
            AddIn.RaiseSelectionChanged();
        };
        list.MouseMove += (sender, args) =>
        {
            int index = list.IndexFromPoint(args.Location);
            DesignFile.Current.SnapHit = 0 > index ? null : (Element)list.Items[index];
        };
        list.MouseLeave += (sender, args) => DesignFile.Current.SnapHit = null;
        keyin.KeyDown += (sender, args) =>
        {
            if (Keys.Enter == args.KeyCode)
            {
                args.SuppressKeyPress = true;
                Keyin(keyin.Text);
                keyin.Clear();
            }
        };
        form.FormClosed += (sender, args) => AddIn.RaiseNewDesignFile(AddIn.NewDesignFileEventArgs.When.BeforeDesignFileClose);
        form.Controls.Add(list);
        form.Controls.Add(keyin);
        WindowManager.HostForm = form;
        return form;
    }
}
