// Stand-in for the CAD host's native functions and structures. Element and model ids live in unmanaged
// memory, as the host's do; each function does the plain work that its name says.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Bentley.Internal.MicroStation;
using Bentley.Ustn;

namespace Bentley.Ustn
{
    public struct mdlDesc { public int Id; }
    public struct DgnModelRef { public int ModelId; }
    public struct IElementRef { public long ElementId; }
    public unsafe struct DisplayPath { public DgnModelRef* Root; public IElementRef* Element; }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagWINDOWPOS
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x, y, cx, cy;
        public uint flags;
    }

    public enum UpdateFunction { MDLVIEW_UFI_UPDATE_AFTER_CALLBACKS = 2 }
}

public static unsafe class NativeMethods
{
    private static DgnModelRef* s_activeModel = Allocate<DgnModelRef>();
    private static DisplayPath* s_hitPath = Allocate<DisplayPath>();

    /// <summary>The view functions that add-ins have set, by function and descriptor.</summary>
    public static Dictionary<(UpdateFunction, IntPtr), int> ViewFunctions { get; } = new Dictionary<(UpdateFunction, IntPtr), int>();

    internal static T* Allocate<T>() where T : unmanaged => (T*)Marshal.AllocHGlobal(sizeof(T));

    public static void mdlState_startDefaultCommand() => Session.Instance.StartDefaultCommand();

    /// <summary>The path to the element under the cursor, or null without a snap hit.</summary>
    public static DisplayPath* mdlAccuSnap_getCurrentHit()
    {
        if (null == DesignFile.Current.SnapHit)
            return null;
        s_hitPath->Root = s_activeModel;
        s_hitPath->Element = DesignFile.Current.SnapHit.ElementRef;
        return s_hitPath;
    }

    public static DgnModelRef* mdlDisplayPath_getPathRoot(DisplayPath* pathIn) => pathIn->Root;

    public static IElementRef* mdlDisplayPath_getElem(DisplayPath* pathIn, int indexIn) => 0 == indexIn ? pathIn->Element : null;

    public static void mdlView_setFunction1(UpdateFunction functionIn, mdlDesc* mdlDescIn, int functionPointerIn) =>
        ViewFunctions[(functionIn, (IntPtr)mdlDescIn)] = functionPointerIn;
}
