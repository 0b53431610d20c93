// Stand-in for the MFC window and dialog-data calls and the Win32 window calls that Module1 makes. A window is
// an int handle (stored at +32 of its object) with the texts of its controls, its enabled state and the code
// EndDialog gave it. Objects dispatch through a vtable whose address is at +0: slot 0 DoDataExchange (Serialize
// for archived objects), slot 1 GetMessageMap. No real window is shown: message boxes print to stderr, and the
// user's part is played through SetDlgItemTextA, GetDlgItemTextA, IsWindowEnabled, SendMessageA and GetEndCode (the
// end code). Left out: painting, focus, dialog templates and resources, and every message but WM_COMMAND.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

partial class Module1
{
    internal const uint WM_COMMAND = 0x111;

    private sealed class Wnd
    {
        internal int obj;
        internal bool enabled = true;
        internal int endCode = -1;
        internal readonly Dictionary<int, string> texts = new Dictionary<int, string>();
    }

    private static readonly Dictionary<int, Wnd> windows = new Dictionary<int, Wnd>();
    private static int lastHandle = 0x10000;

    /// <summary>CDialog::Create: makes the window, stores its handle at +32 and fills the controls.</summary>
    internal static unsafe int Create(CDialog* dialog, ushort nIDTemplate, CWnd* pParentWnd)
    {
        int handle = ++lastHandle;
        windows[handle] = new Wnd { obj = (int)dialog };
        *(int*)((nint)dialog + 32) = handle;
        UpdateData((CWnd*)dialog, 0);
        return 1;
    }

    /// <summary>CWnd::UpdateData: runs DoDataExchange (vtable slot 0); 0 when the exchange failed.</summary>
    internal static unsafe int UpdateData(CWnd* window, int bSaveAndValidate)
    {
        CDataExchange dx = new CDataExchange { m_bSaveAndValidate = bSaveAndValidate, m_pDlgWnd = (int)window };
        var doDataExchange = (delegate*<CWnd*, CDataExchange*, void>)*(nint*)*(int*)window;
        try
        {
            doDataExchange(window, &dx);
            return 1;
        }
        catch (CUserException)
        {
            return 0;
        }
    }

    /// <summary>CDataExchange::Fail: ends the exchange, so UpdateData returns 0.</summary>
    internal static unsafe void Fail(CDataExchange* pDX)
    {
        throw new CUserException();
    }

    /// <summary>CDialog::EndDialog: records the code the dialog ended with.</summary>
    internal static unsafe void EndDialog(CDialog* dialog, int nResult)
    {
        windows[*(int*)((nint)dialog + 32)].endCode = nResult;
    }

    /// <summary>The code EndDialog recorded for the window, -1 while it has not ended.</summary>
    internal static int GetEndCode(int hWnd)
    {
        return windows[hWnd].endCode;
    }

    /// <summary>CCmdTarget::OnCmdMsg: calls the handler that the target's message map (vtable slot 1) joins to the command.</summary>
    internal static unsafe int OnCmdMsg(void* target, uint nID, uint nCode)
    {
        var getMessageMap = (delegate*<void*, AFX_MSGMAP*>)*(nint*)(*(int*)target + 8);
        for (AFX_MSGMAP_ENTRY* entry = getMessageMap(target)->lpEntries; entry->pfn != 0; entry++)
        {
            if (entry->nMessage == WM_COMMAND && entry->nID == nID && entry->nCode == nCode)
            {
                ((delegate*<void*, void>)entry->pfn)(target);
                return 1;
            }
        }

        return 0;
    }

    /// <summary>A vtable in low memory holding the given function pointers; returns its address.</summary>
    internal static unsafe int NewVtable(params nint[] slots)
    {
        nint* vtable = (nint*)@new((uint)(slots.Length * sizeof(nint)));
        for (int i = 0; i < slots.Length; i++)
            vtable[i] = slots[i];
        return (int)vtable;
    }

    /// <summary>A message map joining each command id to its handler, given as pairs (id, handler).</summary>
    internal static unsafe AFX_MSGMAP* NewMessageMap(params nint[] commands)
    {
        AFX_MSGMAP* map = (AFX_MSGMAP*)@new((uint)sizeof(AFX_MSGMAP));
        AFX_MSGMAP_ENTRY* entries = (AFX_MSGMAP_ENTRY*)@new((uint)((commands.Length / 2 + 1) * sizeof(AFX_MSGMAP_ENTRY)));
        for (int i = 0; i < commands.Length / 2; i++)
            entries[i] = new AFX_MSGMAP_ENTRY { nMessage = WM_COMMAND, nID = (uint)commands[2 * i], nLastID = (uint)commands[2 * i], pfn = commands[2 * i + 1] };
        entries[commands.Length / 2] = new AFX_MSGMAP_ENTRY();
        *map = new AFX_MSGMAP { lpEntries = entries };
        return map;
    }

    private static unsafe string exchange(CDataExchange* pDX, int nIDC, string value)
    {
        Wnd window = windows[*(int*)(pDX->m_pDlgWnd + 32)];
        if (pDX->m_bSaveAndValidate == 0)
        {
            window.texts[nIDC] = value;
            return null;
        }

        string text;
        return window.texts.TryGetValue(nIDC, out text) ? text.Trim() : "";
    }

    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, int* value)
    {
        int number;
        string text = exchange(pDX, nIDC, value->ToString(CultureInfo.InvariantCulture));
        if (text == null)
            return;
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
        {
            AfxMessageBox("Please enter an integer.");
            Fail(pDX);
        }

        *value = number;
    }

    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, double* value)
    {
        double number;
        string text = exchange(pDX, nIDC, value->ToString("G15", CultureInfo.InvariantCulture));
        if (text == null)
            return;
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            AfxMessageBox("Please enter a number.");
            Fail(pDX);
        }

        *value = number;
    }

    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringT* value)
    {
        string text = exchange(pDX, nIDC, ansi(GetString((ATL.CSimpleStringT*)value)));
        if (text != null)
            SetString(value, text);
    }

    internal static int AfxMessageBox(string lpszText)
    {
        Console.Error.WriteLine(lpszText);
        return 1;
    }

    internal static int SendMessageA(int hWnd, uint Msg, uint wParam, int lParam)
    {
        unsafe
        {
            if (Msg == WM_COMMAND)
                OnCmdMsg((void*)windows[hWnd].obj, wParam & 0xFFFF, wParam >> 16);
        }

        return 0;
    }

    internal static int EnableWindow(int hWnd, int bEnable)
    {
        bool wasDisabled = !windows[hWnd].enabled;
        windows[hWnd].enabled = bEnable != 0;
        return wasDisabled ? 1 : 0;
    }

    internal static int IsWindowEnabled(int hWnd)
    {
        return windows[hWnd].enabled ? 1 : 0;
    }

    internal static int SetDlgItemTextA(int hDlg, int nIDDlgItem, string lpString)
    {
        windows[hDlg].texts[nIDDlgItem] = lpString;
        return 1;
    }

    internal static int GetDlgItemTextA(int hDlg, int nIDDlgItem, StringBuilder lpString, int cchMax)
    {
        string text;
        windows[hDlg].texts.TryGetValue(nIDDlgItem, out text);
        text = text ?? "";
        lpString.Clear().Append(text, 0, Math.Min(text.Length, cchMax - 1));
        return lpString.Length;
    }

    /// <summary>Creates one directory level: 0 when it exists already or its parent is missing.</summary>
    internal static unsafe int CreateDirectoryA(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        string path = ansi(lpPathName);
        string parent = Path.GetDirectoryName(Path.GetFullPath(path));
        if (Directory.Exists(path) || File.Exists(path) || (parent != null && !Directory.Exists(parent)))
            return 0;
        Directory.CreateDirectory(path);
        return 1;
    }
}
