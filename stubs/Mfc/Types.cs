// Stand-in for the MFC, ATL and Win32 types that Module1 reaches by pointer, laid out as Module1's offsets
// read them (32-bit addresses held in ints). Only what Module1 and the rest of this stand-in touch; the other
// members of the real classes are left out, and the opaque ones carry no fields.
using System.Runtime.InteropServices;

internal struct CObject
{
}

internal struct CWnd
{
}

internal struct CDialog
{
}

internal struct CDumpContext
{
}

internal struct CCmdUI
{
}

internal struct __POSITION
{
}

internal struct CDataExchange
{
    public int m_bSaveAndValidate;
    public int m_pDlgWnd;
}

internal unsafe struct AFX_MSGMAP_ENTRY
{
    public uint nMessage, nCode, nID, nLastID;
    public nint nSig, pfn;
}

internal unsafe struct AFX_MSGMAP
{
    public nint pfnGetBaseMap;
    public AFX_MSGMAP_ENTRY* lpEntries;
}

internal struct CRuntimeClass
{
    public int m_lpszClassName;
    public int m_nObjectSize;
    public uint m_wSchema;
    public nint m_pfnCreateObject;
    public int m_pBaseClass;
}

// The file's number in the stand-in's table at +0, the mode at +24 (1 = loading).
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct CArchive
{
}

// CArray of CBaselineElement: data pointer at +4, size at +8, allocated size at +12, grow-by at +16.
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct CArray
{
}

// CMap: count at +12.
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct CMap
{
}

internal struct _SECURITY_ATTRIBUTES
{
    public int nLength;
    public int lpSecurityDescriptor;
    public int bInheritHandle;
}

namespace ATL
{
    // CString: a 32-bit pointer to NUL-terminated chars, 0 when empty.
    internal struct CStringT
    {
        public int m_pszData;
    }

    internal struct CSimpleStringT
    {
        public int m_pszData;
    }

    // Temporary buffer of T: the data pointer at +0, pointing to +4 when the data is held inline.
    [StructLayout(LayoutKind.Sequential, Size = 260)]
    internal struct CTempBuffer<T> where T : unmanaged
    {
    }

    internal struct COleDateTime
    {
        public double m_dt;
        public int m_status;
    }
}
