/*
 * Calls Module1's functions directly on unmanaged memory. Objects are allocated with Module1.@new
 * and built with Construct, then given a window by Create with a dialog resource number. They are
 * filled by writing text into controls by id and driven with WM_COMMAND messages or direct calls.
 * Results are read back at fixed byte offsets inside the objects, so these tests depend on the
 * exact memory layout of each class. The window handle used for control access is the int at
 * offset 32 of the object, read by Handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class Module1Tests
{
    private static T* Alloc<T>() where T : unmanaged
    {
        return (T*)Module1.@new((uint)sizeof(T));
    }

    private static sbyte* Ansi(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text);
    }

    private static ATL.CStringT* CString(string text)
    {
        ATL.CStringT* str = Alloc<ATL.CStringT>();
        // SetString starts from a null data pointer rather than whatever the fresh allocation
        // holds.
        str->m_pszData = 0;
        Module1.SetString(str, text);
        return str;
    }

    private static int Handle(void* window)
    {
        return *(int*)((nint)window + 32);
    }

    private static string Text(int window, int control)
    {
        StringBuilder text = new StringBuilder();
        // Reads the control's text with a 256-character buffer, enough for every value these tests
        // type.
        Module1.GetDlgItemTextA(window, control, text, 256);
        return text.ToString();
    }

    private static void Type(int window, int[] controls, string text)
    {
        foreach (int control in controls)
            Module1.SetDlgItemTextA(window, control, text);
    }

    // The 4-mark geometry dialog, created with every distance within 1..100 m.
    private static CBaseline4MarkGeomDlg* Geometry4(string distance1, string error1)
    {
        // Every control except 1060 and 1062 gets a value inside the dialog's ranges, so each case
        // below turns only on those two.
        CBaseline4MarkGeomDlg* dialog = Module1.Construct(Alloc<CBaseline4MarkGeomDlg>());
        Assert.Equal(1, Module1.Create((CDialog*)dialog, 102u, null));
        int window = Handle(dialog);
        Type(window, new[] { 1040, 1041, 1043, 1057, 1058, 1059 }, "1");
        Type(window, new[] { 1047, 1052, 1046, 1065, 1124, 1075 }, "100");
        Type(window, new[] { 1066, 1071, 1097, 1106, 1108 }, "25.5");
        Type(window, new[] { 1122, 1073, 1119, 1112, 1114 }, "0.002");
        Type(window, new[] { 1060 }, distance1);
        Type(window, new[] { 1062 }, error1);
        return dialog;
    }

    [Fact]
    public void Geometry4ChecksRangesAndErrorsOnlyForButton8()
    {
        CBaseline4MarkGeomDlg* dialog = Geometry4("42.25", "0.003");
        // Command 8 validates. With 42.25 and 0.003 the dialog ends with code 8 and stores the
        // typed values at offsets 152 and 200. UpperBound(dialog, 23) reports the limit of 100.
        Module1.SendMessage((CWnd*)dialog, Module1.WM_COMMAND, 8, 0);
        Assert.Equal(8, Module1.GetEndCode(Handle(dialog)));
        Assert.Equal(42.25, *(double*)((nint)dialog + 152));
        Assert.Equal(0.003, *(double*)((nint)dialog + 200));
        Assert.Equal(100, Module1.UpperBound(dialog, 23));

        // 142 is above that bound of 100, so command 8 leaves the dialog open (end code -1), and
        // UpdateData(1) reports failure with 0.
        dialog = Geometry4("142", "0.003");
        Module1.SendMessage((CWnd*)dialog, Module1.WM_COMMAND, 8, 0);
        Assert.Equal(-1, Module1.GetEndCode(Handle(dialog)));
        Assert.Equal(0, Module1.UpdateData((CWnd*)dialog, 1));

        // A zero error value is rejected even though the distance is in range.
        dialog = Geometry4("42", "0");
        Module1.SendMessage((CWnd*)dialog, Module1.WM_COMMAND, 8, 0);
        Assert.Equal(-1, Module1.GetEndCode(Handle(dialog)));

        // Command 7 skips both checks: the dialog ends with 7 and still takes the out-of-range
        // 142.
        dialog = Geometry4("142", "0");
        Module1.SendMessage((CWnd*)dialog, Module1.WM_COMMAND, 7, 0);
        Assert.Equal(7, Module1.GetEndCode(Handle(dialog)));
        Assert.Equal(142, *(double*)((nint)dialog + 152));
    }

    [Fact]
    public void Geometry5ChecksAPairDistance()
    {
        CBaseline5MarkGeomDlg* dialog = Module1.Construct(Alloc<CBaseline5MarkGeomDlg>());
        Module1.Create((CDialog*)dialog, 103u, null);
        int window = Handle(dialog);
        // Control 1050 is in the list given 20 and is then retyped alone, so it is the only value
        // that differs between the rejected save and the accepted one.
        Type(window, new[] { 1057, 1058, 1059, 1080, 1040, 1041, 1042, 1043, 1044, 1045 }, "10");
        Type(window, new[] { 1065, 1124, 1075, 1087, 1046, 1047, 1048, 1052, 1050, 1051 }, "20");
        Type(window, new[] { 1060, 1066, 1071, 1083, 1097, 1106, 1105, 1108, 1109, 1169 }, "15");
        Type(window, new[] { 1062, 1122, 1073, 1085, 1119, 1112, 1117, 1114, 1115, 1116 }, "0.001");
        Type(window, new[] { 1050 }, "12");
        // OnSaveValidated rejects 12 and leaves the window open. After 30 is typed, command 8
        // accepts, and UpperBound(dialog, 24) reports that same 30, while the double at offset 216
        // holds 15.
        Module1.OnSaveValidated(dialog);
        Assert.Equal(-1, Module1.GetEndCode(window));
        Type(window, new[] { 1050 }, "30");
        Module1.SendMessage((CWnd*)dialog, Module1.WM_COMMAND, 8, 0);
        Assert.Equal(8, Module1.GetEndCode(window));
        Assert.Equal(15, *(double*)((nint)dialog + 216));
        Assert.Equal(30, Module1.UpperBound(dialog, 24));
    }

    [Fact]
    public void StationLimitsFollowTheWorkedExamples()
    {
        // For four marks the station fields are three ints from offset 172 and three doubles from
        // 184. They are written directly, so LowerLimit and UpperLimit are checked before any
        // window exists.
        CBaseline4MarkStaDlg* four = Module1.Construct(Alloc<CBaseline4MarkStaDlg>());
        *(int*)((nint)four + 172) = 20;
        *(int*)((nint)four + 176) = 50;
        *(int*)((nint)four + 180) = 70;
        *(double*)((nint)four + 184) = 100;
        *(double*)((nint)four + 192) = 110;
        *(double*)((nint)four + 200) = 130;
        // The expected limits are the worked values for these fields, compared to 9 decimal
        // places.
        Assert.Equal(96.4, Module1.LowerLimit(four, 20), 9);
        Assert.Equal(121.5, Module1.LowerLimit(four, 50), 9);
        Assert.Equal(132.5, Module1.LowerLimit(four, 60), 9);
        Assert.Equal(102.4, Module1.UpperLimit(four, 20), 9);
        Assert.Equal(113.6, Module1.UpperLimit(four, 50), 9);
        Assert.Equal(132.4, Module1.UpperLimit(four, 99), 9);
        Assert.Equal(new uint[] { 52, 150, 430 }, new[] { Module1.bjh(four, 0), Module1.bjh(four, 1), Module1.bjh(four, 2) });
        Module1.Create((CDialog*)four, 104u, null);
        // Once the dialog is created as resource 104, command 3 ends it with code 3.
        Module1.SendMessage((CWnd*)four, Module1.WM_COMMAND, 3, 0);
        Assert.Equal(3, Module1.GetEndCode(Handle(four)));

        // The five-mark version takes four ints and four doubles, so its doubles start at offset
        // 192 instead of 184.
        CBaseline5MarkStaDlg* five = Module1.Construct(Alloc<CBaseline5MarkStaDlg>());
        *(int*)((nint)five + 172) = 20;
        *(int*)((nint)five + 176) = 50;
        *(int*)((nint)five + 180) = 80;
        *(int*)((nint)five + 184) = 90;
        *(double*)((nint)five + 192) = 100;
        *(double*)((nint)five + 200) = 110;
        *(double*)((nint)five + 208) = 130;
        *(double*)((nint)five + 216) = 140;
        Assert.Equal(97.6, Module1.LowerLimit(five, 20), 9);
        Assert.Equal(145.5, Module1.LowerLimit(five, 80), 9);
        Assert.Equal(151.5, Module1.LowerLimit(five, 90), 9);
        Assert.Equal(141.2, Module1.UpperLimit(five, 99), 9);
        Assert.Equal(150u, Module1.bkl(five, 1));
        Module1.Create((CDialog*)five, 105u, null);
        // OnSave alone, with no command message, ends the dialog with code 3.
        Module1.OnSave(five);
        Assert.Equal(3, Module1.GetEndCode(Handle(five)));
    }

    [Fact]
    public void AboutTextIsExchangedBothWays()
    {
        CAboutDlg* about = Module1.Construct(Alloc<CAboutDlg>());
        // The string at offset 148 is set before Create, which puts it into control 1275. After
        // the control is edited, UpdateData(1) returns 1 and writes the new text back into that
        // same string.
        Module1.SetString((ATL.CStringT*)((nint)about + 148), "Calibrate 1.0");
        Module1.Create((CDialog*)about, 100u, null);
        Assert.Equal("Calibrate 1.0", Text(Handle(about), 1275));
        Module1.SetDlgItemTextA(Handle(about), 1275, "edited");
        Assert.Equal(1, Module1.UpdateData((CWnd*)about, 1));
        Assert.True(Module1.Equal((ATL.CStringT*)((nint)about + 148), Ansi("edited")));
    }

    [Fact]
    public void AppCommandTogglesTheFlag()
    {
        CCalibrateApp* app = Module1.Construct(Alloc<CCalibrateApp>());
        // The byte at offset 184 must be 0 after Construct for the first assertion to hold, and
        // each command 32771 flips it. OnCmdMsg returns 1 to report the command handled.
        Assert.Equal(1, Module1.OnCmdMsg(app, 32771, 0));
        Assert.Equal(1, *(sbyte*)((nint)app + 184));
        Module1.OnCmdMsg(app, 32771, 0);
        Assert.Equal(0, *(sbyte*)((nint)app + 184));
    }

    private static CBaselineArrayObj* Baselines(int stations)
    {
        // The first five ints of the array object are zeroed before SetStationCount sizes it. The
        // element count at offset 8 then becomes 6 for 4 stations and 10 for 5.
        CBaselineArrayObj* array = Alloc<CBaselineArrayObj>();
        for (int i = 0; i < 5; i++)
            ((int*)array)[i] = 0;
        Module1.SetStationCount(array, stations);
        for (int i = 0; i < *(int*)((nint)array + 8); i++)
        {
            // Each element gets ints i and i+1 at offsets 4 and 8, and doubles at 16, 24, 32 and
            // 40 equal to i*10 plus offset/8. Element 3, for example, holds 32, 33, 34 and 35.
            CBaselineElement* element = Module1.ElementAt((CArray*)array, i);
            *(int*)((nint)element + 4) = i;
            *(int*)((nint)element + 8) = i + 1;
            for (int field = 16; field <= 40; field += 8)
                *(double*)((nint)element + field) = i * 10 + field / 8;
        }
        return array;
    }

    private static void AssertSameElements(CArray* expected, CArray* actual)
    {
        // Counts must match. Then every 4-byte word from offset 4 up to 44 is compared, which
        // covers both ints and both halves of each double; offset 12 is left out.
        Assert.Equal(*(int*)((nint)expected + 8), *(int*)((nint)actual + 8));
        for (int i = 0; i < *(int*)((nint)expected + 8); i++)
            for (int field = 4; field < 48; field += 4)
                if (field != 12)
                    Assert.Equal(*(int*)((nint)Module1.GetAt(expected, i) + field), *(int*)((nint)Module1.GetAt(actual, i) + field));
    }

    [Fact]
    public void BaselineArraySizesCopiesAndChecksIndices()
    {
        CBaselineArrayObj* four = Baselines(4), five = Baselines(5);
        Assert.Equal(6, *(int*)((nint)four + 8));
        Assert.Equal(10, *(int*)((nint)five + 8));
        Assert.Equal(4, Module1.GetStationCount(four));
        Assert.Equal(5, Module1.GetStationCount(five));

        // Copy overwrites four with five's contents, station count included, so four then reports
        // 5.
        Module1.Copy((CArray*)four, (CArray*)five);
        AssertSameElements((CArray*)five, (CArray*)four);
        Assert.Equal(5, Module1.GetStationCount(four));

        // Valid indices run from 0 to count-1: index 10 on a 10-element array and index -1 both
        // throw CInvalidArgException.
        Assert.Throws<CInvalidArgException>(() => { Module1.ElementAt((CArray*)five, 10); });
        Assert.Throws<CInvalidArgException>(() => { Module1.GetAt((CArray*)five, -1); });
    }

    [Fact]
    public void BaselineArrayIsStoredAndLoaded()
    {
        string path = Path.GetTempFileName();
        CBaselineArrayObj* stored = Baselines(5), loaded = Baselines(4);
        // Mode 0 opens the archive for storing and mode 1 for loading, and the same Serialize call
        // writes or reads accordingly. The load replaces loaded's 6 elements with the stored 10.
        CArchive* ar = Module1.OpenArchive(path, 0);
        Module1.Serialize((CArray*)stored, ar);
        Module1.Close(ar);
        ar = Module1.OpenArchive(path, 1);
        Module1.Serialize((CArray*)loaded, ar);
        Module1.Close(ar);
        AssertSameElements((CArray*)stored, (CArray*)loaded);
    }

    [Fact]
    public void BaselineElementIsReadBackAsAnObject()
    {
        string path = Path.GetTempFileName();
        CBaselineElement* element = Module1.ElementAt((CArray*)Baselines(4), 3);
        CArchive* ar = Module1.OpenArchive(path, 0);
        // The string CBaselineElement is stored ahead of the element's data. Load then yields a
        // new object whose int at 4 and double at 40 match the stored element 3.
        Module1.Store(ar, CString("CBaselineElement"));
        Module1.Serialize(element, ar);
        Module1.Close(ar);

        CBaselineElement* read;
        ar = Module1.OpenArchive(path, 1);
        Module1.Load(ar, &read);
        Module1.Close(ar);
        Assert.Equal(*(double*)((nint)element + 40), *(double*)((nint)read + 40));
        Assert.Equal(3, *(int*)((nint)read + 4));
        // The run-time class of CBaselineElement must name as its base the class that
        // CBaselineElement_GetBaseClass returns.
        Assert.True((CRuntimeClass*)Module1.CBaselineElement_GetThisClass()->m_pBaseClass == Module1.CBaselineElement_GetBaseClass());
    }

    [Fact]
    public void HorizontalDistance()
    {
        // Created through the class's factory function and released with CObject_delete. With the
        // doubles at 32, 16 and 24 set to 5, 1 and 4, GetHorizontalDistance must give 4.
        CBaselineElement* element = (CBaselineElement*)Module1.CBaselineElement_CreateObject();
        *(double*)((nint)element + 32) = 5;
        *(double*)((nint)element + 16) = 1;
        *(double*)((nint)element + 24) = 4;
        Assert.Equal(4, Module1.GetHorizontalDistance(element));
        Module1.CObject_delete(element);
    }

    [Fact]
    public void PowerAndDates()
    {
        // A negative integer exponent gives the reciprocal power, so 2^-3 = 0.125, and pow(0, 0)
        // is taken as 1.
        Assert.Equal(0.125, Module1._Pow_int(2, -3));
        Assert.Equal(1, Module1.pow(0, 0));
        Assert.Equal(1024, Module1.pow(2, 10));

        // Times 0.000001 apart compare equal, while times 0.1 apart differ. With both statuses 2
        // the pair is equal despite that difference; with both statuses 1, or 0 against 1, the
        // pair is unequal.
        ATL.COleDateTime a = new ATL.COleDateTime { m_dt = 1000, m_status = 0 }, b = new ATL.COleDateTime { m_dt = 1000.000001, m_status = 0 };
        Assert.False(Module1.NotEqual(&a, &b));
        b.m_dt = 1000.1;
        Assert.True(Module1.NotEqual(&a, &b));
        a.m_status = b.m_status = 2;
        Assert.False(Module1.NotEqual(&a, &b));
        a.m_status = b.m_status = 1;
        Assert.True(Module1.NotEqual(&a, &b));
        a.m_status = 0;
        Assert.True(Module1.NotEqual(&a, &b));
    }

    [Fact]
    public void StringComparisons()
    {
        ATL.CStringT* abc = CString("abc");
        Assert.True(Module1.Equal(abc, Ansi("abc")));
        Assert.False(Module1.Equal(abc, Ansi("abd")));
        Assert.False(Module1.NotEqual(abc, CString("abc")));
        Assert.True(Module1.NotEqual(abc, CString("")));
        // CompareElements takes a pointer to a narrow string pointer and returns 1 when the
        // CString holds the same text; a null CString throws CInvalidArgException.
        sbyte* psz = Ansi("abc");
        sbyte** element = &psz;
        Assert.Equal(1, Module1.CompareElements(abc, element));
        Assert.Throws<CInvalidArgException>(() => { Module1.CompareElements(null, element); });
    }

    [Fact]
    public void MemoryAndErrors()
    {
        byte* source = (byte*)Module1.malloc(8), target = (byte*)Module1.malloc(8);
        source[0] = 7;
        // A copy succeeds only with a non-null target at least as large as the count: a null
        // target, or a 4-byte target for 8 bytes, throws CInvalidArgException.
        Module1.Checked_memcpy_s(target, 8, source, 8);
        Assert.Equal(7, target[0]);
        Assert.Throws<CInvalidArgException>(() => { Module1.Checked_memcpy_s(null, 8, source, 8); });
        Assert.Throws<CInvalidArgException>(() => { Module1.Checked_memcpy_s(target, 4, source, 8); });

        // One HRESULT maps to CMemoryException; the other becomes a COleException that keeps the
        // code in m_sc.
        Assert.Throws<CMemoryException>(() => { Module1.AtlThrowImpl(-2147024882); });
        Assert.Equal(-2147467259, Assert.Throws<COleException>(() => { Module1.AtlThrowImpl(-2147467259); }).m_sc);

        ATL.CTempBuffer<ushort>* heap = Alloc<ATL.CTempBuffer<ushort>>();
        // AllocateHeap keeps its block pointer in the buffer's first word. After Destruct, a
        // malloc of the same size returns that same block, which shows the block was freed.
        Module1.AllocateHeap(heap, 64);
        int block = *(int*)heap;
        Module1.Destruct(heap);
        Assert.Equal(block, (int)Module1.malloc(64));
        *(int*)heap = (int)heap + 4;
        // With the first word pointing at the object's own storage four bytes in, Destruct must
        // complete without error. The sbyte buffer then repeats the free check with 16 bytes.
        Module1.Destruct(heap);
        ATL.CTempBuffer<sbyte>* buffer = Alloc<ATL.CTempBuffer<sbyte>>();
        Module1.AllocateHeap(buffer, 16);
        block = *(int*)buffer;
        Module1.Destruct(buffer);
        Assert.Equal(block, (int)Module1.malloc(16));
    }

    [Fact]
    public void WindowsListsAndDirectories()
    {
        CAboutDlg* about = Module1.Construct(Alloc<CAboutDlg>());
        Module1.Create((CDialog*)about, 100u, null);
        // Disable and Enable change what IsWindowEnabled reports for the dialog's window.
        Module1.Disable((CWnd*)about);
        Assert.Equal(0, Module1.IsWindowEnabled(Handle(about)));
        Module1.Enable((CWnd*)about);
        Assert.Equal(1, Module1.IsWindowEnabled(Handle(about)));

        CMap* map = Alloc<CMap>();
        *(int*)((nint)map + 12) = 0;
        // GetStartPosition returns null when the int at offset 12 is 0, and -1 when it is 2.
        Assert.True(Module1.GetStartPosition(map) == null);
        *(int*)((nint)map + 12) = 2;
        Assert.Equal(-1, (int)Module1.GetStartPosition(map));

        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // CreateDirectory gives 1 for a new directory. It gives 0 when the directory already
        // exists or its parent is missing, so it creates no intermediate directories.
        Assert.Equal(1, Module1.CreateDirectory(Ansi(path), null));
        Assert.Equal(0, Module1.CreateDirectory(Ansi(path), null));
        Assert.Equal(0, Module1.CreateDirectory(Ansi(path + "/missing/child"), null));
        Assert.True(Directory.Exists(path));
    }

    [Fact]
    public void StartEndsWhenTheRegistrationIsCancelled()
    {
        // With no settings file, Main shows the registration dialog, and cancelling it lets Main
        // return. Check asserts that the dialog did appear.
        File.Delete(ServicesTests.SettingsFile);
        ServicesTests.Check(dialog => ServicesTests.Click(dialog, "Cancel"), () => { Module1.Main(); return false; });
    }
}
