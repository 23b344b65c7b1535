/*
 * Wraps the native document-management API with P/Invoke declarations into dmsgen.dll, dmawin.dll
 * and dmscli.dll. It adds managed helpers that turn returned string pointers into .NET strings and
 * query results into DataTables. CreateDataTableFromSQLSelect is the centre: it runs one select,
 * types each column from the native type code and converts every value. GetAttributeColumnValue,
 * GetClassIdFromClassName and the lookups in Explorer all build on it. A failed select is logged
 * through ELLERAUtilities and yields an empty table, which callers treat the same as no match.
 */
using System;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

public class PWWrapper
{
    /// <summary>
    /// This is the signature that native code calls back for a registered hook; pResult is passed
    /// by reference so the callback can set a result. A delegate handed to aaApi_AddHook has to
    /// stay referenced in managed code for as long as native code may call it, or the garbage
    /// collector can reclaim it.
    /// </summary>
    public delegate int GenericHookFunction(int hookId, int hookType, IntPtr aParam1, int aParam2, ref int pResult);

    /// <summary>
    /// Passed to aaApi_AddHook as its int value, so the numbers 1 to 4 are what the native side
    /// receives.
    /// </summary>
    public enum HookTypes
    {
        AAPREHOOK = 1,
        AAACTIONHOOK = 2,
        AAPOSTHOOK = 3,
        AAPOSTHOOKONFAILURE = 4
    }

    /// <summary>
    /// The members take the default values 0 and 1.
    /// </summary>
    public enum MenuItemStateFlag
    {
        Show,
        GrayedOut
    }

    public enum DocumentProperty
    {
        FileName = 1
    }

    public enum TableProperty
    {
        Name = 1
    }

    [DllImport("dmsgen.dll", CharSet = CharSet.Unicode)]
    public static extern bool aaApi_AddHook(int lHookId, HookTypes hookType, GenericHookFunction hookFunction);

    [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
    public static extern bool aaApi_UpdateDocumentWindows();

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern bool aaApi_IsCurrentUserAdmin();

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_GetCurrentUserId();

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_GetLastErrorId();

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr aaApi_GetUserStringSetting(int lSettingId);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_SelectDocument(int lProjectId, int lDocumentId);

    /// <summary>
    /// The private pointer-returning imports are renamed through EntryPoint, so the public wrappers
    /// below can keep the native name and return a string.
    /// </summary>
    [DllImport("dmscli.dll", EntryPoint = "aaApi_GetDocumentStringProperty", CharSet = CharSet.Unicode)]
    private static extern IntPtr aaApi_GetDocumentStringPropertyPtr(DocumentProperty propertyId, int lIndex);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern bool aaApi_ModifyDocument(int lProjectId, int lDocumentId, int lFileType, int lItemType, int lApplicationId, int lDepartmentId, int lWorkspaceProfileId, string lpctstrFileName, string lpctstrName, string lpctstrDesc);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_SelectTable(int lTableId);

    [DllImport("dmscli.dll", EntryPoint = "aaApi_GetTableStringProperty", CharSet = CharSet.Unicode)]
    private static extern IntPtr aaApi_GetTableStringPropertyPtr(TableProperty propertyId, int lIndex);

    /// <summary>
    /// The helper below reads the return value as the row count, treats a negative value as an
    /// error, and gets the column count back through lColumnCount. It passes IntPtr.Zero for
    /// pColumnBind.
    /// </summary>
    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    private static extern int aaApi_SqlSelect(string lpctstrStatement, IntPtr pColumnBind, ref int lColumnCount);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr aaApi_SqlSelectGetColumnName(int lColumnIndex);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    private static extern int aaApi_SqlSelectGetColumnType(int lColumnIndex);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr aaApi_SqlSelectGetValue(int lRowIndex, int lColumnIndex);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    private static extern bool aaApi_GetProjectNamePath2(int lProjectId, bool bUseDesc, char tchSeparator, StringBuilder lptstrBuffer, int lBufferSize);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_GetProjectIdByNamePath(string lpctstrPath);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr aaApi_SQueryDataBufferSelectAll();

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_DmsDataBufferGetCount(IntPtr hDataBuffer);

    [DllImport("dmscli.dll", EntryPoint = "aaApi_DmsDataBufferGetStringProperty", CharSet = CharSet.Unicode)]
    private static extern IntPtr aaApi_DmsDataBufferGetStringPropertyPtr(IntPtr hDataBuffer, int lPropertyId, int lIndex);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern int aaApi_DmsDataBufferGetNumericProperty(IntPtr hDataBuffer, int lPropertyId, int lIndex);

    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern void aaApi_DmsDataBufferFree(IntPtr hDataBuffer);

    public static string aaApi_GetDocumentStringProperty(DocumentProperty propertyId, int lIndex)
    {
        // Marshal.PtrToStringUni gives null for a zero pointer, so this wrapper and the two below
        // it can return null.
        return Marshal.PtrToStringUni(aaApi_GetDocumentStringPropertyPtr(propertyId, lIndex));
    }

    public static string aaApi_GetTableStringProperty(TableProperty propertyId, int lIndex)
    {
        return Marshal.PtrToStringUni(aaApi_GetTableStringPropertyPtr(propertyId, lIndex));
    }

    public static string aaApi_DmsDataBufferGetStringProperty(IntPtr hDataBuffer, int lPropertyId, int lIndex)
    {
        return Marshal.PtrToStringUni(aaApi_DmsDataBufferGetStringPropertyPtr(hDataBuffer, lPropertyId, lIndex));
    }

    public static string GetPWStringSetting(int iSettingId)
    {
        // Unlike the other string wrappers, this one turns a zero pointer into an empty string.
        return Marshal.PtrToStringUni(aaApi_GetUserStringSetting(iSettingId)) ?? string.Empty;
    }

    public static DataTable CreateDataTableFromSQLSelect(string sSQL, string sTableName)
    {
        DataTable dtResults = new DataTable(sTableName);
        int iColumnCount = 0;
        // One call runs the select, returning the row count and filling iColumnCount; the values
        // are then read by row and column index.
        int iRowCount = aaApi_SqlSelect(sSQL, IntPtr.Zero, ref iColumnCount);
        // On error the table is returned with no columns and no rows, so callers that test
        // Rows.Count see the same result as for no match.
        if (iRowCount < 0)
        {
            ELLERAUtilities.WriteLog("Error {0} in '{1}'", aaApi_GetLastErrorId(), sSQL);
            return dtResults;
        }

        for (int iColumn = 0; iColumn < iColumnCount; iColumn++)
        {
            // SQLite's type codes: 1 integer, 2 float, else text
            int iType = aaApi_SqlSelectGetColumnType(iColumn);
            Type columnType = iType == 1 ? typeof(int) : iType == 2 ? typeof(double) : typeof(string);
            dtResults.Columns.Add(Marshal.PtrToStringUni(aaApi_SqlSelectGetColumnName(iColumn)), columnType);
        }

        for (int iRow = 0; iRow < iRowCount; iRow++)
        {
            DataRow drCurrent = dtResults.NewRow();
            for (int iColumn = 0; iColumn < iColumnCount; iColumn++)
            {
                string sValue = Marshal.PtrToStringUni(aaApi_SqlSelectGetValue(iRow, iColumn));
                // A zero value pointer leaves the cell DBNull. Otherwise the text is converted to
                // the column's type with the invariant culture, so "42" becomes int 42 and "3.5"
                // becomes double 3.5, even where the machine culture uses a comma as the decimal
                // separator.
                if (sValue != null)
                    drCurrent[iColumn] = Convert.ChangeType(sValue, dtResults.Columns[iColumn].DataType, CultureInfo.InvariantCulture);
            }
            dtResults.Rows.Add(drCurrent);
        }
        return dtResults;
    }

    public static string GetAttributeColumnValue(int iProjectId, int iDocumentId, string sColumnName)
    {
        // Finds the folder's attribute table by joining the folder to its environment and the
        // environment to its table record. No row means no table, and the method returns an empty
        // string.
        DataTable dtTable = CreateDataTableFromSQLSelect(string.Format("select t.o_tabname from dms_proj p, dms_env e, dms_tabl t where p.o_projectno={0} and e.o_envno=p.o_envno and t.o_tabno=e.o_tabno", iProjectId), "Table");
        if (dtTable.Rows.Count == 0)
            return string.Empty;

        // Selects the requested column from that table for the one document, matched by folder and
        // item number.
        DataTable dtValue = CreateDataTableFromSQLSelect(string.Format("select {0} from {1} where o_projectno={2} and o_itemno={3}", sColumnName, dtTable.Rows[0][0], iProjectId, iDocumentId), "Value");
        if (dtValue.Rows.Count == 0)
            return string.Empty;
        // A DBNull value becomes an empty string through ToString, just as a missing row does
        // above.
        return dtValue.Rows[0][0].ToString();
    }

    public static string GetProjectNamePath(int iProjectId)
    {
        // Gives the same result as GetProjectNamePath2.
        return GetProjectNamePath2(iProjectId);
    }

    public static string GetProjectNamePath2(int iProjectId)
    {
        StringBuilder sbPath = new StringBuilder(1024);
        // The buffer's capacity of 1024 characters is passed as its size, and the path segments
        // are joined with backslashes, as in Projects\Site A. Returns an empty string when the
        // native call fails.
        if (aaApi_GetProjectNamePath2(iProjectId, false, '\\', sbPath, sbPath.Capacity))
            return sbPath.ToString();
        return string.Empty;
    }

    public static int GetClassIdFromClassName(string sClassName)
    {
        // Apostrophes are doubled as in the document lookups. Returns 0 when no class has that
        // name or when the select fails.
        DataTable dtClass = CreateDataTableFromSQLSelect(string.Format("select o_classno from dms_class where o_classname='{0}'", sClassName.Replace("'", "''")), "Class");
        if (dtClass.Rows.Count == 0)
            return 0;
        return (int)dtClass.Rows[0][0];
    }
}
