/*
 * Implements member functions for several MFC dialogs, a baseline array and its element type, plus
 * shared helpers, as static functions over raw pointers that read and write fields at fixed byte
 * offsets. The two geometry dialogs exchange a string, a block of integers and
 * distance/standard-error pairs with their controls. They range-check those pairs only when a byte
 * flag is set, and their save handlers set or clear that flag before calling UpdateData. The
 * station dialogs derive per-mark lower and upper limits from stored marks and values. The
 * baseline array holds 48-byte elements, sized as n(n-1)/2 pairs for n stations, which it copies,
 * indexes and serializes field by field. The remaining helpers wrap heap buffers, memcpy_s, string
 * and date comparisons, and Win32 calls made through the handle stored at offset 32 of a window.
 */
using System;
using System.Windows.Forms;

partial class Module1
{
    /// <summary>
    /// Exchanges a string at offset 148, twelve integers at offsets 248 to 292 (4 bytes apart) and
    /// six distance/error pairs. The pairs are labelled 1, 2, 3, 12, 13 and 23, and each label is
    /// passed to LowerBound and UpperBound for that distance's range.
    /// </summary>
    internal static unsafe void DoDataExchange(CBaseline4MarkGeomDlg* dialog, CDataExchange* pDX)
    {
        DDX_Text(pDX, 1061, (ATL.CStringT*)((nint)dialog + 148));
        DDX_Text(pDX, 1047, (int*)((nint)dialog + 248));
        DDX_Text(pDX, 1052, (int*)((nint)dialog + 252));
        DDX_Text(pDX, 1046, (int*)((nint)dialog + 256));
        DDX_Text(pDX, 1040, (int*)((nint)dialog + 260));
        DDX_Text(pDX, 1041, (int*)((nint)dialog + 264));
        DDX_Text(pDX, 1043, (int*)((nint)dialog + 268));
        DDX_Text(pDX, 1057, (int*)((nint)dialog + 272));
        DDX_Text(pDX, 1058, (int*)((nint)dialog + 276));
        DDX_Text(pDX, 1059, (int*)((nint)dialog + 280));
        DDX_Text(pDX, 1065, (int*)((nint)dialog + 284));
        DDX_Text(pDX, 1124, (int*)((nint)dialog + 288));
        DDX_Text(pDX, 1075, (int*)((nint)dialog + 292));
        double* error23, distance23, error13, distance13, error12, distance12, error3, distance3, error2, distance2, error1;
        // Distances are six doubles from offset 152 to 192 and their errors six doubles from 200
        // to 240, so the error for a pair sits 48 bytes after its distance.
        double* distance1 = (double*)((nint)dialog + 152);
        DDX_Meters(pDX, 1060, distance1, (eMode)0);
        // The flag at offset 328 gates every range and standard-error check in this exchange.
        // OnSaveUnvalidated clears it and OnSaveValidated sets it before calling UpdateData, so only
        // the OnSaveValidated path validates the entries.
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            // Each distance is checked right after it is exchanged and before its error is
            // exchanged, so the checks run in control order, pair by pair.
            DDV_MinMaxMeters(pDX, distance1, LowerBound(dialog, 1), UpperBound(dialog, 1));
        }
        error1 = (double*)((nint)dialog + 200);
        DDX_StdError(pDX, 1062, error1);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            // Unlike DDV_MinMaxMeters, which gets the field's pointer, DDV_StdError gets the value
            // already read into the field.
            DDV_StdError(pDX, *error1);
        }
        distance2 = (double*)((nint)dialog + 160);
        DDX_Meters(pDX, 1066, distance2, (eMode)0);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_MinMaxMeters(pDX, distance2, LowerBound(dialog, 2), UpperBound(dialog, 2));
        }
        error2 = (double*)((nint)dialog + 208);
        DDX_StdError(pDX, 1122, error2);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_StdError(pDX, *error2);
        }
        distance3 = (double*)((nint)dialog + 168);
        DDX_Meters(pDX, 1071, distance3, (eMode)0);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_MinMaxMeters(pDX, distance3, LowerBound(dialog, 3), UpperBound(dialog, 3));
        }
        error3 = (double*)((nint)dialog + 216);
        DDX_StdError(pDX, 1073, error3);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_StdError(pDX, *error3);
        }
        distance12 = (double*)((nint)dialog + 176);
        DDX_Meters(pDX, 1097, distance12, (eMode)0);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_MinMaxMeters(pDX, distance12, LowerBound(dialog, 12), UpperBound(dialog, 12));
        }
        error12 = (double*)((nint)dialog + 224);
        DDX_StdError(pDX, 1119, error12);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_StdError(pDX, *error12);
        }
        distance13 = (double*)((nint)dialog + 184);
        DDX_Meters(pDX, 1106, distance13, (eMode)0);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_MinMaxMeters(pDX, distance13, LowerBound(dialog, 13), UpperBound(dialog, 13));
        }
        error13 = (double*)((nint)dialog + 232);
        DDX_StdError(pDX, 1112, error13);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_StdError(pDX, *error13);
        }
        distance23 = (double*)((nint)dialog + 192);
        DDX_Meters(pDX, 1108, distance23, (eMode)0);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_MinMaxMeters(pDX, distance23, LowerBound(dialog, 23), UpperBound(dialog, 23));
        }
        error23 = (double*)((nint)dialog + 240);
        DDX_StdError(pDX, 1114, error23);
        if (*(byte*)((nint)dialog + 328) != 0)
        {
            DDV_StdError(pDX, *error23);
        }
    }

    /// <summary>
    /// The dialog pointer is not read; every instance gets the same class-level message map.
    /// </summary>
    internal static unsafe AFX_MSGMAP* GetMessageMap(CBaseline4MarkGeomDlg* dialog)
    {
        return CBaseline4MarkGeomDlg_GetThisMessageMap();
    }

    /// <summary>
    /// Clears the validation flag so the exchange only moves data, then closes with result 7. If
    /// UpdateData returns zero, the dialog stays open.
    /// </summary>
    internal static unsafe void OnSaveUnvalidated(CBaseline4MarkGeomDlg* dialog)
    {
        *(sbyte*)((nint)dialog + 328) = 0;
        // The flag has to be written before UpdateData runs, because the exchange reads it. EndDialog is
        // reached only when UpdateData returns non-zero.
        if (UpdateData((CWnd*)dialog, 1) != 0)
        {
            EndDialog((CDialog*)dialog, 7);
        }
    }

    /// <summary>
    /// Mirrors OnSaveUnvalidated but sets the flag to 1 and closes with result 8, so the result
    /// code shows whether the checked path was taken.
    /// </summary>
    internal static unsafe void OnSaveValidated(CBaseline4MarkGeomDlg* dialog)
    {
        *(sbyte*)((nint)dialog + 328) = 1;
        if (UpdateData((CWnd*)dialog, 1) != 0)
        {
            EndDialog((CDialog*)dialog, 8);
        }
    }

    /// <summary>
    /// Narrows the template ID to 16 bits before forwarding, so an ID above 65535 loses its high
    /// bits, e.g. 65537 becomes 1.
    /// </summary>
    internal static unsafe int Create(CDialog* dialog, uint nIDTemplate, CWnd* pParentWnd)
    {
        return Create(dialog, (ushort)nIDTemplate, pParentWnd);
    }

    /// <summary>
    /// Passes the int at offset 32 of the window as the handle, with 1 to enable it. Disable below
    /// differs only in passing 0.
    /// </summary>
    internal static unsafe void Enable(CWnd* window)
    {
        EnableWindow(*(int*)((nint)window + 32), 1);
    }

    internal static unsafe void Disable(CWnd* window)
    {
        EnableWindow(*(int*)((nint)window + 32), 0);
    }

    internal static unsafe void Dump(CObject* obj, CDumpContext* dc)
    {
    }

    internal static unsafe void AssertValid(CObject* obj)
    {
    }

    internal static unsafe void Serialize(CObject* obj, CArchive* ar)
    {
    }

    /// <summary>
    /// Raises _X to an integer power by repeated squaring, reading the exponent's bits from the
    /// lowest up. A negative _Y uses its magnitude and returns the reciprocal, so _Pow_int(2, -3) = 1 /
    /// 8 = 0.125. A _Y of 0 gives 1 for any _X, including 0.
    /// </summary>
    internal static double _Pow_int(double _X, int _Y)
    {
        uint exponent;

        if (_Y >= 0)
        {
            exponent = (uint)_Y;
        }
        else
        {
            // For int.MinValue the negation wraps back to int.MinValue in unchecked arithmetic,
            // and the uint cast then gives 2147483648, which is the correct magnitude.
            exponent = (uint)(-_Y);
        }

        double result = 1d;

        // Trace for _Pow_int(3, 5): exponent 101b multiplies result by 3 and squares _X to 9; bit
        // 0 is clear, so _X becomes 81; the last bit gives 3 * 81 = 243.
        while (true)
        {
            if ((exponent & 1u) != 0u)
            {
                result = result * _X;
            }

            exponent >>= 1;
            if (exponent == 0u)
            {
                break;
            }

            // Squaring comes after the exit test, so no square is computed once the last bit has
            // been used.
            _X = _X * _X;
        }

        return _Y < 0 ? 1d / result : result;
    }

    internal static double pow(double _X, int _Y)
    {
        return _Pow_int(_X, _Y);
    }

    /// <summary>
    /// Sends the message through the ANSI API to the handle at offset 32 and returns its result
    /// unchanged.
    /// </summary>
    internal static unsafe int SendMessage(CWnd* window, uint message, uint wParam, int lParam)
    {
        return SendMessageA(*(int*)((nint)window + 32), message, wParam, lParam);
    }

    internal static unsafe void DoDataExchange(CWnd* window, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CBaseline4MarkStaDlg* dialog)
    {
        return CBaseline4MarkStaDlg_GetThisMessageMap();
    }

    /// <summary>
    /// Reads mark1 at offset 172 and mark2 at 176, and values at 184, 192 and 200. Example with
    /// marks 10 and 20 and values 100, 103 and 104: at mark 10 it gives 100 - 1.8 = 98.2, and at
    /// mark 20 it gives 0.3 * 20 + 100 - 3.5 = 102.5.
    /// </summary>
    internal static unsafe double LowerLimit(CBaseline4MarkStaDlg* dialog, int atMark)
    {
        int mark1 = *(int*)((nint)dialog + 172);
        if (atMark == mark1)
        {
            return *(double*)((nint)dialog + 184) - atMark * 0.18;
        }

        double slope2, slope1;

        int mark2 = *(int*)((nint)dialog + 176);
        if (atMark == mark2)
        {
            return (*(double*)((nint)dialog + 192) - *(double*)((nint)dialog + 184)) / mark1 * atMark + *(double*)((nint)dialog + 184) - 3.5;
        }

        // Past mark2, the steeper of the two slopes from the value at 184 is used. With the
        // numbers above, slope1 = 0.3 and slope2 = 4 / 20 = 0.2, so mark 30 gives 0.3 * 30 + 100 -
        // 3.5 = 105.5. The division is done in double, so a zero mark yields an infinity or NaN
        // instead of throwing.
        slope1 = (*(double*)((nint)dialog + 192) - *(double*)((nint)dialog + 184)) / mark1;
        slope2 = (*(double*)((nint)dialog + 200) - *(double*)((nint)dialog + 184)) / mark2;
        // On a tie slope2 is taken, which gives the same value.
        if (slope1 > slope2)
        {
            return atMark * slope1 + *(double*)((nint)dialog + 184) - 3.5;
        }

        return atMark * slope2 + *(double*)((nint)dialog + 184) - 3.5;
    }

    /// <summary>
    /// Adds 0.12 per unit of the distance from the previous mark to that mark's value. With marks
    /// 10 and 20, the end mark 30 at offset 180 and values 100, 103 and 104, it returns 101.2,
    /// 104.2 and 105.2. Any atMark other than mark1 or mark2 gets the last result, whatever its own
    /// value.
    /// </summary>
    internal static unsafe double UpperLimit(CBaseline4MarkStaDlg* dialog, int atMark)
    {
        int mark2;
        int mark1 = *(int*)((nint)dialog + 172);
        if (atMark == mark1)
        {
            return mark1 * 0.12 + *(double*)((nint)dialog + 184);
        }

        mark2 = *(int*)((nint)dialog + 176);
        if (atMark == mark2)
        {
            return (mark2 - mark1) * 0.12 + *(double*)((nint)dialog + 192);
        }

        return (*(int*)((nint)dialog + 180) - mark2) * 0.12 + *(double*)((nint)dialog + 200);
    }

    /// <summary>
    /// The result depends only on station; the dialog pointer is not read.
    /// </summary>
    internal static unsafe uint bjh(CBaseline4MarkStaDlg* dialog, uint station)
    {
        // For example, station 0 gives ceil(51.84) = 52, station 1 gives ceil(149.2992) = 150, and
        // station 2 gives ceil(429.98...) = 430. A station above int.MaxValue turns negative on
        // the cast, and _Pow_int then returns a reciprocal.
        return (uint)Math.Ceiling(_Pow_int(2.88, (int)station) * 51.84);
    }

    /// <summary>
    /// This save has no validation flag and closes with result 3 once UpdateData returns non-zero.
    /// </summary>
    internal static unsafe void OnSave(CBaseline4MarkStaDlg* dialog)
    {
        if (UpdateData((CWnd*)dialog, 1) != 0)
        {
            EndDialog((CDialog*)dialog, 3);
        }
    }

    internal static unsafe __POSITION* GetStartPosition(CMap* map)
    {
        int position = 0;
        // Returns a null position for an empty map and -1 (all bits set) otherwise. The value
        // only marks the map as non-empty and is not an element address.
        if (*(int*)((nint)map + 12) != 0)
        {
            position = ~position;
        }

        return (__POSITION*)position;
    }

    internal static void AtlThrowImpl(int hr)
    {
        // This single HRESULT becomes a memory exception and every other value becomes an OLE
        // exception. Both AllocateHeap overloads pass the same value when malloc fails.
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }

        AfxThrowOleException(hr);
    }

    internal static unsafe void DoDataExchange(CBaseline5MarkGeomDlg* dialog, CDataExchange* pDX)
    {
        DDX_Text(pDX, 1061, (ATL.CStringT*)((nint)dialog + 148));
        // The integer block here spans twenty fields from offset 312 to 388, so its layout differs
        // from the four-mark dialog even where control IDs are shared.
        DDX_Text(pDX, 1057, (int*)((nint)dialog + 312));
        DDX_Text(pDX, 1058, (int*)((nint)dialog + 316));
        DDX_Text(pDX, 1059, (int*)((nint)dialog + 320));
        DDX_Text(pDX, 1080, (int*)((nint)dialog + 324));
        DDX_Text(pDX, 1040, (int*)((nint)dialog + 328));
        DDX_Text(pDX, 1041, (int*)((nint)dialog + 332));
        DDX_Text(pDX, 1042, (int*)((nint)dialog + 336));
        DDX_Text(pDX, 1043, (int*)((nint)dialog + 340));
        DDX_Text(pDX, 1044, (int*)((nint)dialog + 344));
        DDX_Text(pDX, 1045, (int*)((nint)dialog + 348));
        DDX_Text(pDX, 1065, (int*)((nint)dialog + 352));
        DDX_Text(pDX, 1124, (int*)((nint)dialog + 356));
        DDX_Text(pDX, 1075, (int*)((nint)dialog + 360));
        DDX_Text(pDX, 1087, (int*)((nint)dialog + 364));
        DDX_Text(pDX, 1046, (int*)((nint)dialog + 368));
        DDX_Text(pDX, 1047, (int*)((nint)dialog + 372));
        DDX_Text(pDX, 1048, (int*)((nint)dialog + 376));
        DDX_Text(pDX, 1052, (int*)((nint)dialog + 380));
        DDX_Text(pDX, 1050, (int*)((nint)dialog + 384));
        DDX_Text(pDX, 1051, (int*)((nint)dialog + 388));
        double* error34, distance34, error24, distance24, error23, distance23, error14, distance14, error13, distance13, error12, distance12, error4, distance4, error3, distance3, error2, distance2, error1;
        // Ten distances lie at offsets 152 to 224 and their ten errors at 232 to 304. The pair
        // labels 1, 2, 3, 4, 12, 13, 14, 23, 24 and 34 go to the bound functions.
        double* distance1 = (double*)((nint)dialog + 152);
        DDX_Meters(pDX, 1060, distance1, (eMode)0);
        // The flag at offset 432 gates every check below in the same way. OnSaveUnvalidated clears it
        // and OnSaveValidated sets it before calling UpdateData.
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance1, LowerBound(dialog, 1), UpperBound(dialog, 1));
        }
        error1 = (double*)((nint)dialog + 232);
        DDX_StdError(pDX, 1062, error1);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error1);
        }
        distance2 = (double*)((nint)dialog + 160);
        DDX_Meters(pDX, 1066, distance2, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance2, LowerBound(dialog, 2), UpperBound(dialog, 2));
        }
        error2 = (double*)((nint)dialog + 240);
        DDX_StdError(pDX, 1122, error2);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error2);
        }
        distance3 = (double*)((nint)dialog + 168);
        DDX_Meters(pDX, 1071, distance3, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance3, LowerBound(dialog, 3), UpperBound(dialog, 3));
        }
        error3 = (double*)((nint)dialog + 248);
        DDX_StdError(pDX, 1073, error3);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error3);
        }
        distance4 = (double*)((nint)dialog + 176);
        DDX_Meters(pDX, 1083, distance4, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance4, LowerBound(dialog, 4), UpperBound(dialog, 4));
        }
        error4 = (double*)((nint)dialog + 256);
        DDX_StdError(pDX, 1085, error4);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error4);
        }
        distance12 = (double*)((nint)dialog + 184);
        DDX_Meters(pDX, 1097, distance12, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance12, LowerBound(dialog, 12), UpperBound(dialog, 12));
        }
        error12 = (double*)((nint)dialog + 264);
        DDX_StdError(pDX, 1119, error12);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error12);
        }
        distance13 = (double*)((nint)dialog + 192);
        DDX_Meters(pDX, 1106, distance13, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance13, LowerBound(dialog, 13), UpperBound(dialog, 13));
        }
        error13 = (double*)((nint)dialog + 272);
        DDX_StdError(pDX, 1112, error13);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error13);
        }
        distance14 = (double*)((nint)dialog + 200);
        DDX_Meters(pDX, 1105, distance14, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance14, LowerBound(dialog, 14), UpperBound(dialog, 14));
        }
        error14 = (double*)((nint)dialog + 280);
        DDX_StdError(pDX, 1117, error14);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error14);
        }
        distance23 = (double*)((nint)dialog + 208);
        DDX_Meters(pDX, 1108, distance23, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance23, LowerBound(dialog, 23), UpperBound(dialog, 23));
        }
        error23 = (double*)((nint)dialog + 288);
        DDX_StdError(pDX, 1114, error23);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error23);
        }
        distance24 = (double*)((nint)dialog + 216);
        DDX_Meters(pDX, 1109, distance24, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance24, LowerBound(dialog, 24), UpperBound(dialog, 24));
        }
        error24 = (double*)((nint)dialog + 296);
        DDX_StdError(pDX, 1115, error24);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error24);
        }
        distance34 = (double*)((nint)dialog + 224);
        DDX_Meters(pDX, 1169, distance34, (eMode)0);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_MinMaxMeters(pDX, distance34, LowerBound(dialog, 34), UpperBound(dialog, 34));
        }
        error34 = (double*)((nint)dialog + 304);
        DDX_StdError(pDX, 1116, error34);
        if (*(byte*)((nint)dialog + 432) != 0)
        {
            DDV_StdError(pDX, *error34);
        }
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CBaseline5MarkGeomDlg* dialog)
    {
        return CBaseline5MarkGeomDlg_GetThisMessageMap();
    }

    /// <summary>
    /// Uses the same result codes as the four-mark dialog: 7 for the unchecked save here and 8 for
    /// the checked one.
    /// </summary>
    internal static unsafe void OnSaveUnvalidated(CBaseline5MarkGeomDlg* dialog)
    {
        *(sbyte*)((nint)dialog + 432) = 0;
        if (UpdateData((CWnd*)dialog, 1) != 0)
        {
            EndDialog((CDialog*)dialog, 7);
        }
    }

    internal static unsafe void OnSaveValidated(CBaseline5MarkGeomDlg* dialog)
    {
        *(sbyte*)((nint)dialog + 432) = 1;
        // The flag is set before UpdateData so the exchange applies the range and standard-error checks.
        if (UpdateData((CWnd*)dialog, 1) != 0)
        {
            EndDialog((CDialog*)dialog, 8);
        }
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CBaseline5MarkStaDlg* dialog)
    {
        return CBaseline5MarkStaDlg_GetThisMessageMap();
    }

    /// <summary>
    /// Five-mark form of LowerLimit: 0.12 per unit at the first mark and 2.5 subtracted elsewhere. At
    /// mark3 only the first two slopes compete; past it the largest of the three is used.
    /// </summary>
    internal static unsafe double LowerLimit(CBaseline5MarkStaDlg* dialog, int atMark)
    {
        int mark1 = *(int*)((nint)dialog + 172);
        if (atMark == mark1)
        {
            // Reads mark1 to mark3 at offsets 172 to 180 and values at 192, 200, 208 and 216. With
            // mark1 = 10 and a value of 100 at 192, this gives 100 - 1.2 = 98.8.
            return *(double*)((nint)dialog + 192) - atMark * 0.12;
        }

        double slope3, slope2, slope1;

        double secondSlope, firstSlope;

        int mark2 = *(int*)((nint)dialog + 176);
        if (atMark == mark2)
        {
            return (*(double*)((nint)dialog + 200) - *(double*)((nint)dialog + 192)) / mark1 * atMark + *(double*)((nint)dialog + 192) - 2.5;
        }

        int mark3 = *(int*)((nint)dialog + 180);
        if (atMark == mark3)
        {
            firstSlope = (*(double*)((nint)dialog + 200) - *(double*)((nint)dialog + 192)) / mark1;
            secondSlope = (*(double*)((nint)dialog + 208) - *(double*)((nint)dialog + 192)) / mark2;
            if (firstSlope > secondSlope)
            {
                return atMark * firstSlope + *(double*)((nint)dialog + 192) - 2.5;
            }

            return atMark * secondSlope + *(double*)((nint)dialog + 192) - 2.5;
        }

        // Example with marks 10, 20 and 30 and values 100, 103, 104 and 106: the slopes are 0.3,
        // 0.2 and 0.2, so slope1 wins and mark 40 gives 0.3 * 40 + 100 - 2.5 = 109.5.
        slope1 = (*(double*)((nint)dialog + 200) - *(double*)((nint)dialog + 192)) / mark1;
        slope2 = (*(double*)((nint)dialog + 208) - *(double*)((nint)dialog + 192)) / mark2;
        slope3 = (*(double*)((nint)dialog + 216) - *(double*)((nint)dialog + 192)) / mark3;
        // Strict comparisons mean ties go to the later slope, which gives the same value.
        if (slope1 > slope2 && slope1 > slope3)
        {
            return atMark * slope1 + *(double*)((nint)dialog + 192) - 2.5;
        }

        if (slope2 > slope3)
        {
            return atMark * slope2 + *(double*)((nint)dialog + 192) - 2.5;
        }

        return atMark * slope3 + *(double*)((nint)dialog + 192) - 2.5;
    }

    /// <summary>
    /// Extends UpperLimit to three segments, with the end mark at offset 184. With marks 10, 20 and
    /// 30, end 40 and values 100, 103, 104 and 106, mark 30 gives 10 * 0.12 + 104 = 105.2, and any
    /// other unmatched mark gives 10 * 0.12 + 106 = 107.2.
    /// </summary>
    internal static unsafe double UpperLimit(CBaseline5MarkStaDlg* dialog, int atMark)
    {
        int mark3, mark2;
        int mark1 = *(int*)((nint)dialog + 172);
        if (atMark == mark1)
        {
            return mark1 * 0.12 + *(double*)((nint)dialog + 192);
        }

        mark2 = *(int*)((nint)dialog + 176);
        if (atMark == mark2)
        {
            return (mark2 - mark1) * 0.12 + *(double*)((nint)dialog + 200);
        }

        mark3 = *(int*)((nint)dialog + 180);
        if (atMark == mark3)
        {
            return (mark3 - mark2) * 0.12 + *(double*)((nint)dialog + 208);
        }

        return (*(int*)((nint)dialog + 184) - mark3) * 0.12 + *(double*)((nint)dialog + 216);
    }

    /// <summary>
    /// Uses the same formula as bjh; for example, station 0 gives 52.
    /// </summary>
    internal static unsafe uint bkl(CBaseline5MarkStaDlg* dialog, uint station)
    {
        return (uint)Math.Ceiling(_Pow_int(2.88, (int)station) * 51.84);
    }

    internal static unsafe void OnSave(CBaseline5MarkStaDlg* dialog)
    {
        if (UpdateData((CWnd*)dialog, 1) != 0)
        {
            EndDialog((CDialog*)dialog, 3);
        }
    }

    /// <summary>
    /// The loop squares nStations, and the size becomes (n² - n) / 2, the number of unordered
    /// station pairs. For example, 4 gives 6 and 5 gives 10. Since n² - n is always even, the
    /// integer division loses nothing.
    /// </summary>
    internal static unsafe void SetStationCount(CBaselineArrayObj* array, int nStations)
    {
        uint exponent;
        double power, factor;
        double count = nStations;
        factor = count;
        exponent = 2u;
        power = 1d;
        while (true)
        {
            if ((exponent & 1u) != 0u)
            {
                power = power * factor;
            }

            exponent >>= 1;
            if (exponent == 0u)
            {
                break;
            }

            factor = factor * factor;
        }

        SetSize((CArray*)array, (int)(power - count) / 2, -1);
    }

    internal static unsafe int GetStationCount(CBaselineArrayObj* array)
    {
        // This reverses the pair count from SetStationCount. Only a size of exactly 6 (four marks) reads as 4;
        // every other size, including 10 and 0, reads as 5.
        return *(int*)((nint)array + 8) != 6 ? 5 : 4;
    }

    /// <summary>
    /// Copying onto itself is skipped. Otherwise the target is resized to the source count, read as
    /// the int at offset 8, and each 48-byte element is copied with Assign. Element data is read
    /// through the int at offset 4.
    /// </summary>
    internal static unsafe void Copy(CArray* array, CArray* src)
    {
        if ((nint)array != (nint)src)
        {
            SetSize(array, *(int*)((nint)src + 8), -1);
            CBaselineElement* target, source;
            int remaining = *(int*)((nint)src + 8);
            source = (CBaselineElement*)*(int*)((nint)src + 4);
            target = (CBaselineElement*)*(int*)((nint)array + 4);
            if (remaining != 0)
            {
                // When the count is non-zero, both data pointers must be set, or an
                // invalid-argument exception is thrown before any element is touched.
                if (target == null || source == null)
                {
                    AfxThrowInvalidArgException();
                }

                do
                {
                    remaining--;
                    // The target pointer is saved before it is advanced, so Assign writes into the
                    // current element while both cursors move 48 bytes in step.
                    CBaselineElement* current = target;
                    target = (CBaselineElement*)((nint)target + 48);
                    Assign(current, source);
                    source = (CBaselineElement*)((nint)source + 48);
                }
                while (remaining != 0);
            }
        }
    }

    /// <summary>
    /// Valid indices are 0 up to the count minus 1. For example, index 2 returns the data pointer
    /// plus 96.
    /// </summary>
    internal static unsafe CBaselineElement* ElementAt(CArray* array, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            return (CBaselineElement*)((nint)nIndex * 48 + *(int*)((nint)array + 4));
        }

        AfxThrowInvalidArgException();
        return null;
    }

    internal static unsafe CBaselineElement* GetAt(CArray* array, int nIndex)
    {
        // Same bounds rule as ElementAt: elements are 48 bytes apart and out-of-range indices throw.
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            return (CBaselineElement*)((nint)nIndex * 48 + *(int*)((nint)array + 4));
        }

        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>
    /// Bit 0 clear in the archive's mode word at offset 24 selects storing. The count is written or
    /// read before the elements so that a load can resize the array before SerializeElements fills
    /// it.
    /// </summary>
    internal static unsafe void Serialize(CArray* array, CArchive* ar)
    {
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            WriteCount(ar, (uint)*(int*)((nint)array + 8));
        }
        else
        {
            uint count = ReadCount(ar);
            SetSize(array, (int)count, -1);
        }

        SerializeElements(ar, *(int*)((nint)array + 4), *(int*)((nint)array + 8));
    }

    /// <summary>
    /// Writes a length prefix, then that many units from the string's buffer. It returns the
    /// archive so calls can be chained.
    /// </summary>
    internal static unsafe CArchive* Store(CArchive* ar, ATL.CStringT* str)
    {
        AfxWriteStringLength(ar, (uint)GetLength((ATL.CSimpleStringT*)str), 0);
        Write(ar, GetString((ATL.CSimpleStringT*)str), (uint)GetLength((ATL.CSimpleStringT*)str));
        return ar;
    }

    /// <summary>
    /// The allocated block replaces the pointer in the buffer's first field. A failed malloc throws
    /// through AtlThrowImpl before that field is written.
    /// </summary>
    internal static unsafe void AllocateHeap(ATL.CTempBuffer<ushort>* buffer, uint nBytes)
    {
        ushort* memory = (ushort*)malloc(nBytes);
        if (memory == null)
        {
            AtlThrowImpl(-2147024882);
        }

        *(ushort**)buffer = memory;
    }

    internal static unsafe void AllocateHeap(ATL.CTempBuffer<sbyte>* buffer, uint nBytes)
    {
        sbyte* memory = (sbyte*)malloc(nBytes);
        if (memory == null)
        {
            AtlThrowImpl(-2147024882);
        }

        *(sbyte**)buffer = memory;
    }

    internal static unsafe void FreeHeap(ATL.CTempBuffer<ushort>* buffer)
    {
        free(*(void**)buffer);
    }

    /// <summary>
    /// Frees only when the pointer at offset 0 differs from the address of the buffer's own offset
    /// 4, which is the state after AllocateHeap has replaced it.
    /// </summary>
    internal static unsafe void Destruct(ATL.CTempBuffer<ushort>* buffer)
    {
        if (*(int*)buffer != (nint)buffer + 4)
        {
            FreeHeap(buffer);
        }
    }

    internal static unsafe void FreeHeap(ATL.CTempBuffer<sbyte>* buffer)
    {
        free(*(void**)buffer);
    }

    internal static unsafe void Destruct(ATL.CTempBuffer<sbyte>* buffer)
    {
        // Same inline check as the other Destruct: a pointer to offset 4 of the buffer itself is never freed.
        if (*(int*)buffer != (nint)buffer + 4)
        {
            FreeHeap(buffer);
        }
    }

    /// <summary>
    /// Results 0 and 80 return normally; 12 raises a memory exception, and any other non-zero
    /// result raises an invalid-argument exception.
    /// </summary>
    internal static unsafe void Checked_memcpy_s(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        int result = memcpy_s(_S1, _S1max, _S2, _N);
        if (result == 0 || result == 80)
        {
            return;
        }

        if (result == 12)
        {
            AfxThrowMemoryException();
        }

        AfxThrowInvalidArgException();
    }

    internal static unsafe void delete(void* p, void* place)
    {
    }

    /// <summary>
    /// Compares the status ints at offset 8 first, and different statuses are always unequal. Two
    /// status-0 values are equal when they differ by less than 5.787037037037037e-06; for example,
    /// 100.0 and 100.000005 compare equal, so this returns false. Two status-2 values are always
    /// equal, and any other shared status is unequal.
    /// </summary>
    internal static unsafe bool NotEqual(ATL.COleDateTime* self, ATL.COleDateTime* date)
    {
        int status = *(int*)((nint)self + 8);
        int result = 1;
        if (status == *(int*)((nint)date + 8))
        {
            if (status == 0)
            {
                if (*(double*)self + 5.787037037037037e-06 > *(double*)date && *(double*)self - 5.787037037037037e-06 < *(double*)date)
                {
                    result = 0;
                }
            }
            else if (status == 2)
            {
                result = 0;
            }
        }

        return result != 0;
    }

    internal static unsafe CObject* CBaselineElement_CreateObject()
    {
        // If constructing the element throws, the finally block releases the 48 bytes through CObject_delete.
        // A null allocation returns null without constructing.
        CBaselineElement* memory = (CBaselineElement*)@new(48u);
        bool constructed = false;
        CBaselineElement* element;
        try
        {
            if (memory != null)
            {
                element = Construct(memory);
            }
            else
            {
                element = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor(&CObject_delete, memory);
            }
        }

        return (CObject*)element;
    }

    /// <summary>
    /// Reports CObject as the base class in the runtime-class chain.
    /// </summary>
    internal static unsafe CRuntimeClass* CBaselineElement_GetBaseClass()
    {
        return CObject_GetThisClass();
    }

    internal static unsafe void CBaselineElement_ClassInit()
    {
        AfxClassInit(CBaselineElement_GetThisClass());
    }

    /// <summary>
    /// ReadObject is given CBaselineElement's runtime class, and the result is stored into *pOb.
    /// The archive is returned for chaining.
    /// </summary>
    internal static unsafe CArchive* Load(CArchive* ar, CBaselineElement** pOb)
    {
        *pOb = (CBaselineElement*)ReadObject(ar, CBaselineElement_GetThisClass());
        return ar;
    }

    /// <summary>
    /// Copies the ints at offsets 4 and 8 and the four doubles at 16 to 40. Bytes 0 to 3 and 12 to
    /// 15 of target keep their old contents.
    /// </summary>
    internal static unsafe CBaselineElement* Assign(CBaselineElement* target, CBaselineElement* element)
    {
        *(int*)((nint)target + 4) = *(int*)((nint)element + 4);
        *(int*)((nint)target + 8) = *(int*)((nint)element + 8);
        *(double*)((nint)target + 16) = *(double*)((nint)element + 16);
        *(double*)((nint)target + 24) = *(double*)((nint)element + 24);
        *(double*)((nint)target + 32) = *(double*)((nint)element + 32);
        *(double*)((nint)target + 40) = *(double*)((nint)element + 40);
        return target;
    }

    /// <summary>
    /// Store and load walk the same six fields in the same order and types. Changing either
    /// sequence alone would make archives written by one be read misaligned by the other.
    /// </summary>
    internal static unsafe void Serialize(CBaselineElement* element, CArchive* ar)
    {
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            Store(ar, *(int*)((nint)element + 4));
            Store(ar, *(int*)((nint)element + 8));
            Store(ar, *(double*)((nint)element + 16));
            Store(ar, *(double*)((nint)element + 24));
            Store(ar, *(double*)((nint)element + 32));
            Store(ar, *(double*)((nint)element + 40));
        }
        else
        {
            Load(ar, (int*)((nint)element + 4));
            Load(ar, (int*)((nint)element + 8));
            Load(ar, (double*)((nint)element + 16));
            Load(ar, (double*)((nint)element + 24));
            Load(ar, (double*)((nint)element + 32));
            Load(ar, (double*)((nint)element + 40));
        }
    }

    /// <summary>
    /// Computes sqrt(d² - (a - b)²), with d at offset 32, a at 16 and b at 24. For example, d = 5,
    /// a = 13 and b = 10 give sqrt(25 - 9) = 4. When |a - b| exceeds d, Math.Sqrt returns NaN.
    /// </summary>
    internal static unsafe double GetHorizontalDistance(CBaselineElement* element)
    {
        uint offsetExponent, distanceExponent;
        double offsetSquared, offset, distanceSquared;
        // Each loop below is _Pow_int() inlined with exponent 2, so it just squares its value.
        double distance = *(double*)((nint)element + 32);
        distanceExponent = 2u;
        distanceSquared = 1d;
        while (true)
        {
            if ((distanceExponent & 1u) != 0u)
            {
                distanceSquared = distanceSquared * distance;
            }

            distanceExponent >>= 1;
            if (distanceExponent == 0u)
            {
                break;
            }

            distance = distance * distance;
        }

        offset = *(double*)((nint)element + 16) - *(double*)((nint)element + 24);
        offsetExponent = 2u;
        offsetSquared = 1d;
        while (true)
        {
            if ((offsetExponent & 1u) != 0u)
            {
                offsetSquared = offsetSquared * offset;
            }

            offsetExponent >>= 1;
            if (offsetExponent == 0u)
            {
                break;
            }

            offset = offset * offset;
        }

        return Math.Sqrt(distanceSquared - offsetSquared);
    }

    /// <summary>
    /// This is the deleter passed to ___CxxCallUnwindDelDtor when element construction fails.
    /// </summary>
    internal static unsafe void CObject_delete(void* p)
    {
        delete(p);
    }

    internal static unsafe bool Equal(ATL.CStringT* str1, sbyte* psz2)
    {
        return Compare(str1, psz2) == 0;
    }

    /// <summary>
    /// Returns true when the strings differ, the opposite of Equal.
    /// </summary>
    internal static unsafe bool NotEqual(ATL.CStringT* str1, ATL.CStringT* str2)
    {
        return Compare(str1, GetString((ATL.CSimpleStringT*)str2)) != 0;
    }

    /// <summary>
    /// Throws on a null pointer. Otherwise it returns 1 for equal strings and 0 for different ones,
    /// the reverse of Compare's zero-means-equal convention.
    /// </summary>
    internal static unsafe int CompareElements(ATL.CStringT* pElement1, sbyte** pElement2)
    {
        if (pElement1 == null || pElement2 == null)
        {
            AfxThrowInvalidArgException();
        }

        return Compare(pElement1, *pElement2) == 0 ? 1 : 0;
    }

    /// <summary>
    /// Forwards to the ANSI form of the Win32 call and returns its non-zero-on-success result.
    /// </summary>
    internal static unsafe int CreateDirectory(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        return CreateDirectoryA(lpPathName, lpSecurityAttributes);
    }

    /// <summary>
    /// Turns the activation service's bool into 1 or 0.
    /// </summary>
    internal static int ProductActivated()
    {
        return CalibrateServices.ActivationService.ProductIsActivated() ? 1 : 0;
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CCalibrateApp* app)
    {
        return CCalibrateApp_GetThisMessageMap();
    }

    /// <summary>
    /// Exchanges a single string at offset 148 with control 1275.
    /// </summary>
    internal static unsafe void DoDataExchange(CAboutDlg* dialog, CDataExchange* pDX)
    {
        DDX_Text(pDX, 1275, (ATL.CStringT*)((nint)dialog + 148));
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CAboutDlg* dialog)
    {
        return CAboutDlg_GetThisMessageMap();
    }

    internal static unsafe void bno(CAboutDlg* dialog, CCmdUI* pCmdUI)
    {
    }

    /// <summary>
    /// Toggles the byte at offset 184: 0 becomes 1 and any non-zero value becomes 0.
    /// </summary>
    internal static unsafe void bod(CCalibrateApp* app)
    {
        int value = *(sbyte*)((nint)app + 184) == 0 ? 1 : 0;
        *(sbyte*)((nint)app + 184) = (sbyte)value;
    }
}
