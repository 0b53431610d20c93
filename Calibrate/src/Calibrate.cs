/*
 * Sets up hand-built object layouts for the calibration program: each class is a fixed-size raw
 * memory block, and the static constructor builds the shared tables those blocks point to
 * (vtables, message maps and a runtime-class record for CBaselineElement). Each Construct overload
 * zero-fills a block and stamps its vtable into the first four bytes, so objects must be allocated
 * with @new and then passed to Construct. Main builds the application object that way and then
 * runs the activation check. The bound accessors read integers at fixed byte offsets inside the
 * geometry dialogs, and the DDV helpers check values from those dialogs during data exchange.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque 332-byte block with no declared fields; members are reached only by byte offset, as
/// LowerBound and UpperBound do (up to offset 292 plus four bytes), so Size must stay large enough
/// to hold them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 332)]
internal struct CBaseline4MarkGeomDlg
{
}

/// <summary>
/// Opaque 436-byte block; the five-mark bound offsets run from 312 up to 388 plus four bytes, all
/// inside this size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 436)]
internal struct CBaseline5MarkGeomDlg
{
}

[StructLayout(LayoutKind.Sequential, Size = 208)]
internal struct CBaseline4MarkStaDlg
{
}

[StructLayout(LayoutKind.Sequential, Size = 224)]
internal struct CBaseline5MarkStaDlg
{
}

/// <summary>
/// Size must agree with m_nObjectSize in the runtime-class record (48) and with the 48-byte stride
/// used by SerializeElements.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct CBaselineElement
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct CBaselineArrayObj
{
}

[StructLayout(LayoutKind.Sequential, Size = 152)]
internal struct CAboutDlg
{
}

[StructLayout(LayoutKind.Sequential, Size = 188)]
internal struct CCalibrateApp
{
}

internal enum eMode
{
    Meters = 0,
}

partial class Module1
{
    /// <summary>
    /// Runtime-class record for CBaselineElement, allocated and filled once in the static
    /// constructor and returned by CBaselineElement_GetThisClass.
    /// </summary>
    private static unsafe CRuntimeClass* classCBaselineElement;
    /// <summary>
    /// Built once in the static constructor; the *_GetThisMessageMap accessors hand back these
    /// pointers and never rebuild them.
    /// </summary>
    private static unsafe AFX_MSGMAP* geom4Map, sta4Map, geom5Map, sta5Map, appMap, aboutMap;
    /// <summary>
    /// Table addresses held as int; ConstructObject writes one of these into the first four bytes
    /// of each new object.
    /// </summary>
    private static int geom4Vtable, sta4Vtable, geom5Vtable, sta5Vtable, appVtable, aboutVtable, elementVtable;

    /// <summary>
    /// Runs before any Module1 member is first used, so the Construct overloads always find their
    /// vtables already built.
    /// </summary>
    static unsafe Module1()
    {
        // Geometry dialogs get their own typed DoDataExchange and GetMessageMap entries.
        geom4Vtable = NewVtable((nint)(delegate*<CBaseline4MarkGeomDlg*, CDataExchange*, void>)&DoDataExchange, (nint)(delegate*<CBaseline4MarkGeomDlg*, AFX_MSGMAP*>)&GetMessageMap);
        // Station dialogs take the DoDataExchange overload that accepts a CWnd*, while their
        // GetMessageMap entry stays typed to the dialog.
        sta4Vtable = NewVtable((nint)(delegate*<CWnd*, CDataExchange*, void>)&DoDataExchange, (nint)(delegate*<CBaseline4MarkStaDlg*, AFX_MSGMAP*>)&GetMessageMap);
        geom5Vtable = NewVtable((nint)(delegate*<CBaseline5MarkGeomDlg*, CDataExchange*, void>)&DoDataExchange, (nint)(delegate*<CBaseline5MarkGeomDlg*, AFX_MSGMAP*>)&GetMessageMap);
        sta5Vtable = NewVtable((nint)(delegate*<CWnd*, CDataExchange*, void>)&DoDataExchange, (nint)(delegate*<CBaseline5MarkStaDlg*, AFX_MSGMAP*>)&GetMessageMap);
        // The application object has no data-exchange routine, so that slot holds 0.
        appVtable = NewVtable(0, (nint)(delegate*<CCalibrateApp*, AFX_MSGMAP*>)&GetMessageMap);
        aboutVtable = NewVtable((nint)(delegate*<CAboutDlg*, CDataExchange*, void>)&DoDataExchange, (nint)(delegate*<CAboutDlg*, AFX_MSGMAP*>)&GetMessageMap);
        // Elements carry only a Serialize entry; SerializeElements reaches the same routine
        // directly.
        elementVtable = NewVtable((nint)(delegate*<CBaselineElement*, CArchive*, void>)&Serialize);
        // Pairs command ID 7 with OnSaveUnvalidated and ID 8 with OnSaveValidated; the five-mark
        // geometry map below uses the same pairing.
        geom4Map = NewMessageMap(7, (nint)(delegate*<CBaseline4MarkGeomDlg*, void>)&OnSaveUnvalidated, 8, (nint)(delegate*<CBaseline4MarkGeomDlg*, void>)&OnSaveValidated);
        sta4Map = NewMessageMap(3, (nint)(delegate*<CBaseline4MarkStaDlg*, void>)&OnSave);
        geom5Map = NewMessageMap(7, (nint)(delegate*<CBaseline5MarkGeomDlg*, void>)&OnSaveUnvalidated, 8, (nint)(delegate*<CBaseline5MarkGeomDlg*, void>)&OnSaveValidated);
        sta5Map = NewMessageMap(3, (nint)(delegate*<CBaseline5MarkStaDlg*, void>)&OnSave);
        // The application map holds one entry, routing command ID 32771 to bod.
        appMap = NewMessageMap(32771, (nint)(delegate*<CCalibrateApp*, void>)&bod);
        // Built with no entries, so the about dialog handles no commands of its own.
        aboutMap = NewMessageMap();
        // The record is allocated and then filled: object size 48, schema 1, a factory for new
        // elements and CObject as the base class.
        classCBaselineElement = (CRuntimeClass*)@new((uint)sizeof(CRuntimeClass));
        *classCBaselineElement = new CRuntimeClass { m_lpszClassName = (int)cstr("CBaselineElement"), m_nObjectSize = 48, m_wSchema = 1, m_pfnCreateObject = (nint)(delegate*<CObject*>)&CBaselineElement_CreateObject, m_pBaseClass = (int)CObject_GetThisClass() };
        // Called only after classCBaselineElement is filled in, so anything it reads from that
        // record is already set.
        CBaselineElement_ClassInit();
    }

    [STAThread]
    internal static unsafe void Main()
    {
        // The block is allocated first and then initialised by Construct, which zeroes it and sets
        // its vtable.
        Construct((CCalibrateApp*)@new((uint)sizeof(CCalibrateApp)));
        // The licence gate: not activated, the program ends. The code holds no main window, so after a
        // successful activation there is nothing more to open either.
        ProductActivated();
    }

    private static unsafe void* ConstructObject(void* obj, int size, int vtable)
    {
        // Zeroing must come first: writing the vtable and then clearing the block would erase it.
        for (int i = 0; i < size; i++)
            ((byte*)obj)[i] = 0;
        *(int*)obj = vtable;
        // Returns the same pointer it was given, so the typed Construct overloads can cast and
        // return it directly.
        return obj;
    }

    internal static unsafe CBaseline4MarkGeomDlg* Construct(CBaseline4MarkGeomDlg* dialog)
    {
        // Each overload passes its own struct size and vtable; a wrong pairing would leave an
        // object dispatching through another class's table.
        return (CBaseline4MarkGeomDlg*)ConstructObject(dialog, sizeof(CBaseline4MarkGeomDlg), geom4Vtable);
    }

    internal static unsafe CBaseline4MarkStaDlg* Construct(CBaseline4MarkStaDlg* dialog)
    {
        return (CBaseline4MarkStaDlg*)ConstructObject(dialog, sizeof(CBaseline4MarkStaDlg), sta4Vtable);
    }

    internal static unsafe CBaseline5MarkGeomDlg* Construct(CBaseline5MarkGeomDlg* dialog)
    {
        return (CBaseline5MarkGeomDlg*)ConstructObject(dialog, sizeof(CBaseline5MarkGeomDlg), geom5Vtable);
    }

    internal static unsafe CBaseline5MarkStaDlg* Construct(CBaseline5MarkStaDlg* dialog)
    {
        return (CBaseline5MarkStaDlg*)ConstructObject(dialog, sizeof(CBaseline5MarkStaDlg), sta5Vtable);
    }

    internal static unsafe CBaselineElement* Construct(CBaselineElement* element)
    {
        return (CBaselineElement*)ConstructObject(element, sizeof(CBaselineElement), elementVtable);
    }

    internal static unsafe CAboutDlg* Construct(CAboutDlg* dialog)
    {
        return (CAboutDlg*)ConstructObject(dialog, sizeof(CAboutDlg), aboutVtable);
    }

    internal static unsafe CCalibrateApp* Construct(CCalibrateApp* app)
    {
        return (CCalibrateApp*)ConstructObject(app, sizeof(CCalibrateApp), appVtable);
    }

    /// <summary>
    /// These accessors only return the maps built by the static constructor; before that
    /// constructor has run they would be null.
    /// </summary>
    internal static unsafe AFX_MSGMAP* CBaseline4MarkGeomDlg_GetThisMessageMap()
    {
        return geom4Map;
    }

    internal static unsafe AFX_MSGMAP* CBaseline4MarkStaDlg_GetThisMessageMap()
    {
        return sta4Map;
    }

    internal static unsafe AFX_MSGMAP* CBaseline5MarkGeomDlg_GetThisMessageMap()
    {
        return geom5Map;
    }

    internal static unsafe AFX_MSGMAP* CBaseline5MarkStaDlg_GetThisMessageMap()
    {
        return sta5Map;
    }

    internal static unsafe AFX_MSGMAP* CCalibrateApp_GetThisMessageMap()
    {
        return appMap;
    }

    internal static unsafe AFX_MSGMAP* CAboutDlg_GetThisMessageMap()
    {
        return aboutMap;
    }

    internal static unsafe CRuntimeClass* CBaselineElement_GetThisClass()
    {
        return classCBaselineElement;
    }

    /// <summary>
    /// Lower bound in whole metres for distance 1, 2, 3 (to each mark) or 12, 13, 23 (between marks).
    /// </summary>
    internal static unsafe int LowerBound(CBaseline4MarkGeomDlg* dialog, int distance)
    {
        // Distance 1 maps to offset 272, 2 to 276 and 3 to 280; 12 maps to 260 and 13 to 264, and
        // any other value falls through to 268, the slot for 23.
        int offset = distance switch { 1 => 272, 2 => 276, 3 => 280, 12 => 260, 13 => 264, _ => 268 };
        return *(int*)((nint)dialog + offset);
    }

    internal static unsafe int UpperBound(CBaseline4MarkGeomDlg* dialog, int distance)
    {
        // The between-mark upper bounds do not mirror the lower ones: 12 reads 256, 13 reads 248
        // and anything else (23) reads 252, while 1 to 3 read 284 to 292.
        int offset = distance switch { 1 => 284, 2 => 288, 3 => 292, 12 => 256, 13 => 248, _ => 252 };
        return *(int*)((nint)dialog + offset);
    }

    /// <summary>
    /// Offset of the lower bound for distance 1 to 4 or 12, 13, 14, 23, 24, 34 of the five-mark dialog; the
    /// upper bound stands 40 bytes after it.
    /// </summary>
    private static int BoundOffset(int distance)
    {
        // For example, distance 14 gives 336 for the lower bound and 376 for the upper; any value
        // not listed, including 34, gives 348 and 388.
        return distance switch { 1 => 312, 2 => 316, 3 => 320, 4 => 324, 12 => 328, 13 => 332, 14 => 336, 23 => 340, 24 => 344, _ => 348 };
    }

    internal static unsafe int LowerBound(CBaseline5MarkGeomDlg* dialog, int distance)
    {
        return *(int*)((nint)dialog + BoundOffset(distance));
    }

    internal static unsafe int UpperBound(CBaseline5MarkGeomDlg* dialog, int distance)
    {
        // The fixed 40-byte step holds for all ten distances, so the upper-bound table ends at
        // 388.
        return *(int*)((nint)dialog + BoundOffset(distance) + 40);
    }

    internal static unsafe void DDX_Meters(CDataExchange* pDX, int nIDC, double* value, eMode mode)
    {
        // Delegates straight to DDX_Text for doubles, so conversion and parse errors follow
        // DDX_Text.
        DDX_Text(pDX, nIDC, value);
    }

    internal static unsafe void DDX_StdError(CDataExchange* pDX, int nIDC, double* value)
    {
        // Same path as DDX_Meters: the standard error is exchanged as a plain double through
        // DDX_Text.
        DDX_Text(pDX, nIDC, value);
    }

    internal static unsafe void DDV_MinMaxMeters(CDataExchange* pDX, double* value, int minimum, int maximum)
    {
        // Runs only when the first int of pDX is nonzero (the direction flag in MFC's
        // CDataExchange), so loading controls never triggers it. Bounds are inclusive: with 10 and
        // 500, both 10 and 500 pass and 500.1 fails.
        if (*(int*)pDX != 0 && (*value < minimum || *value > maximum))
        {
            AfxMessageBox(string.Format("Enter a distance between {0} m and {1} m.", minimum, maximum));
            // Fail is called after the message box, so the user sees the range before exchange
            // stops.
            Fail(pDX);
        }
    }

    internal static unsafe void DDV_StdError(CDataExchange* pDX, double value)
    {
        // Written as !(value > 0) so that zero, negatives and NaN all fail; a NaN would slip
        // through the range test in DDV_MinMaxMeters.
        if (*(int*)pDX != 0 && !(value > 0d))
        {
            AfxMessageBox("Enter a standard error greater than 0.");
            Fail(pDX);
        }
    }

    internal static unsafe void SerializeElements(CArchive* ar, int pElements, int nCount)
    {
        // pElements is a raw address. Element i starts at pElements + i * 48, so with a count of 3
        // the elements sit at offsets 0, 48 and 96, and a count of zero or less serialises
        // nothing.
        for (int i = 0; i < nCount; i++)
        {
            Serialize((CBaselineElement*)(pElements + i * 48), ar);
        }
    }
}
