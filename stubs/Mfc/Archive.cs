// Stand-in for MFC's CArchive over a file, its runtime classes (CRuntimeClass, AfxClassInit, ReadObject),
// CArray<CBaselineElement>::SetSize and the ATL CString calls that Module1 makes. The archive keeps MFC's
// encodings of counts and string lengths; an object is stored as its class name (as Store writes a string)
// followed by its Serialize data. Left out: object and schema tags, Unicode strings, buffering and
// CArchiveException.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

partial class Module1
{
    private static readonly Dictionary<int, FileStream> archives = new Dictionary<int, FileStream>();
    private static readonly List<int> classes = new List<int>();
    private static unsafe CRuntimeClass* classCObject;
    private static unsafe sbyte* emptyString;

    /// <summary>CArchive on a file: nMode 0 stores (the file is created), 1 loads.</summary>
    internal static unsafe CArchive* OpenArchive(string path, int nMode)
    {
        CArchive* ar = (CArchive*)@new((uint)sizeof(CArchive));
        *(int*)ar = archives.Count + 1;
        *(int*)((nint)ar + 24) = nMode;
        archives[*(int*)ar] = (nMode & 1) != 0 ? File.OpenRead(path) : File.Create(path);
        return ar;
    }

    /// <summary>CArchive::Close: closes the file and frees the archive.</summary>
    internal static unsafe void Close(CArchive* ar)
    {
        archives[*(int*)ar].Dispose();
        free(ar);
    }

    internal static unsafe void Write(CArchive* ar, void* lpBuf, uint nMax)
    {
        byte[] data = new byte[nMax];
        Marshal.Copy((nint)lpBuf, data, 0, (int)nMax);
        archives[*(int*)ar].Write(data, 0, (int)nMax);
    }

    /// <summary>CArchive::Read: returns the number of bytes read.</summary>
    internal static unsafe uint Read(CArchive* ar, void* lpBuf, uint nMax)
    {
        byte[] data = new byte[nMax];
        int read = archives[*(int*)ar].Read(data, 0, (int)nMax);
        Marshal.Copy(data, 0, (nint)lpBuf, read);
        return (uint)read;
    }

    internal static unsafe CArchive* Store(CArchive* ar, int i)
    {
        Write(ar, &i, 4);
        return ar;
    }

    internal static unsafe CArchive* Store(CArchive* ar, double d)
    {
        Write(ar, &d, 8);
        return ar;
    }

    internal static unsafe CArchive* Load(CArchive* ar, int* i)
    {
        Read(ar, i, 4);
        return ar;
    }

    internal static unsafe CArchive* Load(CArchive* ar, double* d)
    {
        Read(ar, d, 8);
        return ar;
    }

    /// <summary>CArchive::WriteCount: a WORD, or 0xFFFF and a DWORD.</summary>
    internal static unsafe void WriteCount(CArchive* ar, uint dwCount)
    {
        ushort word = (ushort)System.Math.Min(dwCount, 0xFFFFu);
        Write(ar, &word, 2);
        if (word == 0xFFFF)
            Write(ar, &dwCount, 4);
    }

    /// <summary>CArchive::ReadCount.</summary>
    internal static unsafe uint ReadCount(CArchive* ar)
    {
        ushort word = 0;
        uint dwCount = 0;
        Read(ar, &word, 2);
        if (word != 0xFFFF)
            return word;
        Read(ar, &dwCount, 4);
        return dwCount;
    }

    /// <summary>A byte below 255, else 0xFF and a WORD below 0xFFFE, else 0xFF, 0xFFFF and a DWORD.</summary>
    internal static unsafe void AfxWriteStringLength(CArchive* ar, uint nLength, int bUnicode)
    {
        byte marker = (byte)System.Math.Min(nLength, 0xFFu);
        ushort word = (ushort)System.Math.Min(nLength, 0xFFFFu);
        Write(ar, &marker, 1);
        if (marker == 0xFF)
            Write(ar, &word, 2);
        if (marker == 0xFF && nLength >= 0xFFFE)
            Write(ar, &nLength, 4);
    }

    internal static unsafe uint AfxReadStringLength(CArchive* ar)
    {
        byte marker = 0;
        ushort word = 0;
        uint length = 0;
        Read(ar, &marker, 1);
        if (marker < 0xFF)
            return marker;
        Read(ar, &word, 2);
        if (word < 0xFFFE)
            return word;
        Read(ar, &length, 4);
        return length;
    }

    internal static unsafe void AfxClassInit(CRuntimeClass* pNewClass)
    {
        classes.Add((int)pNewClass);
    }

    /// <summary>CObject's runtime class, the base of every other.</summary>
    internal static unsafe CRuntimeClass* CObject_GetThisClass()
    {
        if (classCObject == null)
        {
            classCObject = (CRuntimeClass*)@new((uint)sizeof(CRuntimeClass));
            *classCObject = new CRuntimeClass { m_lpszClassName = (int)cstr("CObject"), m_nObjectSize = 4 };
        }

        return classCObject;
    }

    /// <summary>CArchive::ReadObject: the registered class of the stored name, created and serialized.</summary>
    internal static unsafe CObject* ReadObject(CArchive* ar, CRuntimeClass* pClassRefRequested)
    {
        byte[] name = new byte[AfxReadStringLength(ar)];
        fixed (byte* p = name)
            Read(ar, p, (uint)name.Length);
        foreach (int registered in classes)
        {
            CRuntimeClass* pClass = (CRuntimeClass*)registered;
            if (ansi((sbyte*)pClass->m_lpszClassName) != Encoding.UTF8.GetString(name))
                continue;
            for (CRuntimeClass* pBase = pClass; pBase != null; pBase = (CRuntimeClass*)pBase->m_pBaseClass)
            {
                if (pBase == pClassRefRequested)
                {
                    CObject* pOb = ((delegate*<CObject*>)pClass->m_pfnCreateObject)();
                    ((delegate*<CObject*, CArchive*, void>)*(nint*)*(int*)pOb)(pOb, ar);
                    return pOb;
                }
            }
        }

        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>CArray::SetSize for 48-byte CBaselineElements, constructing new ones with Construct.</summary>
    internal static unsafe void SetSize(CArray* array, int nNewSize, int nGrowBy)
    {
        int* data = (int*)((nint)array + 4), size = (int*)((nint)array + 8), maxSize = (int*)((nint)array + 12), growBy = (int*)((nint)array + 16);
        if (nGrowBy >= 0)
            *growBy = nGrowBy;
        if (nNewSize == 0)
        {
            free((void*)*data);
            *data = *size = *maxSize = 0;
            return;
        }

        if (nNewSize > *maxSize)
        {
            int grow = *growBy != 0 ? *growBy : System.Math.Min(1024, System.Math.Max(4, *size / 8));
            int newMax = System.Math.Max(nNewSize, *maxSize + grow);
            byte* newData = (byte*)@new((uint)(newMax * 48));
            if (*data != 0)
                memcpy_s(newData, (uint)(newMax * 48), (void*)*data, (uint)(*size * 48));
            free((void*)*data);
            *data = (int)newData;
            *maxSize = newMax;
        }

        for (int i = *size; i < nNewSize; i++)
            Construct((CBaselineElement*)(*data + i * 48));
        *size = nNewSize;
    }

    /// <summary>CString::GetLength.</summary>
    internal static unsafe int GetLength(ATL.CSimpleStringT* str)
    {
        return strlen(GetString(str));
    }

    /// <summary>CString::GetString: the chars, "" for an empty string.</summary>
    internal static unsafe sbyte* GetString(ATL.CSimpleStringT* str)
    {
        if (emptyString == null)
            emptyString = cstr("");
        return str->m_pszData != 0 ? (sbyte*)str->m_pszData : emptyString;
    }

    /// <summary>CString::Compare: below, at or above 0 as the string sorts before, with or after psz.</summary>
    internal static unsafe int Compare(ATL.CStringT* str, sbyte* psz)
    {
        sbyte* p = GetString((ATL.CSimpleStringT*)str);
        while (*p != 0 && *p == *psz)
        {
            p++;
            psz++;
        }

        return (byte)*p - (byte)*psz;
    }

    /// <summary>CString assignment: frees the old chars and holds a copy of text.</summary>
    internal static unsafe void SetString(ATL.CStringT* str, string text)
    {
        free((void*)str->m_pszData);
        str->m_pszData = text.Length == 0 ? 0 : (int)cstr(text);
    }

    private static unsafe sbyte* cstr(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
        sbyte* chars = (sbyte*)@new((uint)bytes.Length);
        Marshal.Copy(bytes, 0, (nint)chars, bytes.Length);
        return chars;
    }

    private static unsafe int strlen(sbyte* chars)
    {
        int length = 0;
        while (chars[length] != 0)
            length++;
        return length;
    }

    private static unsafe string ansi(sbyte* chars)
    {
        return new string(chars, 0, strlen(chars), Encoding.UTF8);
    }
}
