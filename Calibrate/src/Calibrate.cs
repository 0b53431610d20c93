using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 332)]
internal struct CBaseline4MarkGeomDlg
{
}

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
    private static unsafe CRuntimeClass* classCBaselineElement;
    private static unsafe AFX_MSGMAP* geom4Map, sta4Map, geom5Map, sta5Map, appMap, aboutMap;
    private static int geom4Vtable, sta4Vtable, geom5Vtable, sta5Vtable, appVtable, aboutVtable, elementVtable;

    static unsafe Module1()
    {
        geom4Vtable = cmu((nint)(delegate*<CBaseline4MarkGeomDlg*, CDataExchange*, void>)&bid, (nint)(delegate*<CBaseline4MarkGeomDlg*, AFX_MSGMAP*>)&bie);
        sta4Vtable = cmu((nint)(delegate*<CWnd*, CDataExchange*, void>)&bix, (nint)(delegate*<CBaseline4MarkStaDlg*, AFX_MSGMAP*>)&bjc);
        geom5Vtable = cmu((nint)(delegate*<CBaseline5MarkGeomDlg*, CDataExchange*, void>)&bjs, (nint)(delegate*<CBaseline5MarkGeomDlg*, AFX_MSGMAP*>)&bjt);
        sta5Vtable = cmu((nint)(delegate*<CWnd*, CDataExchange*, void>)&bix, (nint)(delegate*<CBaseline5MarkStaDlg*, AFX_MSGMAP*>)&bkg);
        appVtable = cmu(0, (nint)(delegate*<CCalibrateApp*, AFX_MSGMAP*>)&bnb);
        aboutVtable = cmu((nint)(delegate*<CAboutDlg*, CDataExchange*, void>)&bnl, (nint)(delegate*<CAboutDlg*, AFX_MSGMAP*>)&bnm);
        elementVtable = cmu((nint)(delegate*<CBaselineElement*, CArchive*, void>)&bmb);
        geom4Map = cmt(7, (nint)(delegate*<CBaseline4MarkGeomDlg*, void>)&bik, 8, (nint)(delegate*<CBaseline4MarkGeomDlg*, void>)&bil);
        sta4Map = cmt(3, (nint)(delegate*<CBaseline4MarkStaDlg*, void>)&bji);
        geom5Map = cmt(7, (nint)(delegate*<CBaseline5MarkGeomDlg*, void>)&bjz, 8, (nint)(delegate*<CBaseline5MarkGeomDlg*, void>)&bka);
        sta5Map = cmt(3, (nint)(delegate*<CBaseline5MarkStaDlg*, void>)&bkm);
        appMap = cmt(32771, (nint)(delegate*<CCalibrateApp*, void>)&bod);
        aboutMap = cmt();
        classCBaselineElement = (CRuntimeClass*)@new((uint)sizeof(CRuntimeClass));
        *classCBaselineElement = new CRuntimeClass { m_lpszClassName = (int)cstr("CBaselineElement"), m_nObjectSize = 48, m_wSchema = 1, m_pfnCreateObject = (nint)(delegate*<CObject*>)&blq, m_pBaseClass = (int)cnf() };
        blu();
    }

    [STAThread]
    internal static unsafe void Main()
    {
        boc((CCalibrateApp*)@new((uint)sizeof(CCalibrateApp)));
        // The licence gate: not activated, the program ends. The code holds no main window, so after a
        // successful activation there is nothing more to open either.
        ProductActivated();
    }

    private static unsafe void* bjj(void* obj, int size, int vtable)
    {
        for (int i = 0; i < size; i++)
            ((byte*)obj)[i] = 0;
        *(int*)obj = vtable;
        return obj;
    }

    internal static unsafe CBaseline4MarkGeomDlg* bic(CBaseline4MarkGeomDlg* dialog)
    {
        return (CBaseline4MarkGeomDlg*)bjj(dialog, sizeof(CBaseline4MarkGeomDlg), geom4Vtable);
    }

    internal static unsafe CBaseline4MarkStaDlg* bjb(CBaseline4MarkStaDlg* dialog)
    {
        return (CBaseline4MarkStaDlg*)bjj(dialog, sizeof(CBaseline4MarkStaDlg), sta4Vtable);
    }

    internal static unsafe CBaseline5MarkGeomDlg* bjr(CBaseline5MarkGeomDlg* dialog)
    {
        return (CBaseline5MarkGeomDlg*)bjj(dialog, sizeof(CBaseline5MarkGeomDlg), geom5Vtable);
    }

    internal static unsafe CBaseline5MarkStaDlg* bkf(CBaseline5MarkStaDlg* dialog)
    {
        return (CBaseline5MarkStaDlg*)bjj(dialog, sizeof(CBaseline5MarkStaDlg), sta5Vtable);
    }

    internal static unsafe CBaselineElement* blw(CBaselineElement* element)
    {
        return (CBaselineElement*)bjj(element, sizeof(CBaselineElement), elementVtable);
    }

    internal static unsafe CAboutDlg* bnk(CAboutDlg* dialog)
    {
        return (CAboutDlg*)bjj(dialog, sizeof(CAboutDlg), aboutVtable);
    }

    internal static unsafe CCalibrateApp* boc(CCalibrateApp* app)
    {
        return (CCalibrateApp*)bjj(app, sizeof(CCalibrateApp), appVtable);
    }

    internal static unsafe AFX_MSGMAP* bif()
    {
        return geom4Map;
    }

    internal static unsafe AFX_MSGMAP* bjd()
    {
        return sta4Map;
    }

    internal static unsafe AFX_MSGMAP* bju()
    {
        return geom5Map;
    }

    internal static unsafe AFX_MSGMAP* bkh()
    {
        return sta5Map;
    }

    internal static unsafe AFX_MSGMAP* bnc()
    {
        return appMap;
    }

    internal static unsafe AFX_MSGMAP* bnn()
    {
        return aboutMap;
    }

    internal static unsafe CRuntimeClass* bls()
    {
        return classCBaselineElement;
    }

    /// <summary>
    /// Lower bound in whole metres for distance 1, 2, 3 (to each mark) or 12, 13, 23 (between marks).
    /// </summary>
    internal static unsafe int bih(CBaseline4MarkGeomDlg* dialog, int distance)
    {
        int offset = distance switch { 1 => 272, 2 => 276, 3 => 280, 12 => 260, 13 => 264, _ => 268 };
        return *(int*)((nint)dialog + offset);
    }

    internal static unsafe int bii(CBaseline4MarkGeomDlg* dialog, int distance)
    {
        int offset = distance switch { 1 => 284, 2 => 288, 3 => 292, 12 => 256, 13 => 248, _ => 252 };
        return *(int*)((nint)dialog + offset);
    }

    /// <summary>
    /// Offset of the lower bound for distance 1 to 4 or 12, 13, 14, 23, 24, 34 of the five-mark dialog; the
    /// upper bound stands 40 bytes after it.
    /// </summary>
    private static int bjv(int distance)
    {
        return distance switch { 1 => 312, 2 => 316, 3 => 320, 4 => 324, 12 => 328, 13 => 332, 14 => 336, 23 => 340, 24 => 344, _ => 348 };
    }

    internal static unsafe int bjw(CBaseline5MarkGeomDlg* dialog, int distance)
    {
        return *(int*)((nint)dialog + bjv(distance));
    }

    internal static unsafe int bjx(CBaseline5MarkGeomDlg* dialog, int distance)
    {
        return *(int*)((nint)dialog + bjv(distance) + 40);
    }

    internal static unsafe void DDX_Meters(CDataExchange* pDX, int nIDC, double* value, eMode mode)
    {
        DDX_Text(pDX, nIDC, value);
    }

    internal static unsafe void DDX_StdError(CDataExchange* pDX, int nIDC, double* value)
    {
        DDX_Text(pDX, nIDC, value);
    }

    internal static unsafe void DDV_MinMaxMeters(CDataExchange* pDX, double* value, int minimum, int maximum)
    {
        if (*(int*)pDX != 0 && (*value < minimum || *value > maximum))
        {
            AfxMessageBox(string.Format("Enter a distance between {0} m and {1} m.", minimum, maximum));
            cmc(pDX);
        }
    }

    internal static unsafe void DDV_StdError(CDataExchange* pDX, double value)
    {
        if (*(int*)pDX != 0 && !(value > 0d))
        {
            AfxMessageBox("Enter a standard error greater than 0.");
            cmc(pDX);
        }
    }

    internal static unsafe void bma(CArchive* ar, int pElements, int nCount)
    {
        for (int i = 0; i < nCount; i++)
        {
            bmb((CBaselineElement*)(pElements + i * 48), ar);
        }
    }
}
