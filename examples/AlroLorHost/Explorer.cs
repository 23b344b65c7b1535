/*
 * Declares the native entry points in dmscli.dll and dmawin.dll that Program calls for the login
 * and for each user action, and adds lookups that turn a folder id and a document name into the
 * ids and fields those actions need. The lookups run SQL through
 * PWWrapper.CreateDataTableFromSQLSelect and read the results by column position, so each select
 * list fixes what each index means. Program calls them only after aaApi_Login has returned true.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace AlroLorHost
{
    // Explorer's part on the ProjectWise stand-in (stubs/): the login and the user actions
    // that Explorer carries out, each of which calls the hooks registered for it.
    public static class Explorer
    {
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_Login(int lDsType, string lpctstrDSource, string lpctstrUser, string lpctstrPassword, string lpctstrSchema);

        /// <summary>
        /// The pwstub entry points use ANSI marshalling, so each string, and each element of the
        /// string arrays, reaches native code as a narrow-character string, unlike the Unicode
        /// aaApi declarations.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Ansi)]
        public static extern bool pwstub_SetDocumentAttributes(int iProjectId, int iDocumentId, int iCount, string[] columns, string[] values);

        [DllImport("dmscli.dll", CharSet = CharSet.Ansi)]
        public static extern int pwstub_CreateDocument(int iProjectId, string sFileName, string sName, string sDesc, string sSourceFile, string sMimeType, int iCount, string[] columns, string[] values);

        [DllImport("dmscli.dll", CharSet = CharSet.Ansi)]
        public static extern int pwstub_CopyDocument(int iProjectId, int iDocumentId, int iTargetProjectId);

        /// <summary>
        /// projectIds and documentIds are parallel arrays of iCount entries, and entry i of both
        /// names one document.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Ansi)]
        public static extern bool pwstub_CheckInDocuments(int iCount, int[] projectIds, int[] documentIds);

        [DllImport("dmawin.dll", CharSet = CharSet.Ansi)]
        public static extern int pwstub_GetDocumentWindowUpdates();

        public static int GetDocumentId(int iProjectId, string sDocumentName)
        {
            // Doubling each apostrophe keeps the name a single SQL literal, so a'b.dwg becomes
            // 'a''b.dwg'. A name with no match in the folder yields 0, which callers pass on
            // unchanged.
            DataTable dtResults = PWWrapper.CreateDataTableFromSQLSelect(string.Format("select o_itemno from dms_doc where o_projectno={0} and o_itemname='{1}'", iProjectId, sDocumentName.Replace("'", "''")), "Document");
            // The cast expects o_itemno to come back with type code 1, which
            // CreateDataTableFromSQLSelect builds as an int column.
            return dtResults.Rows.Count > 0 ? (int)dtResults.Rows[0][0] : 0;
        }

        public static DataRow GetDocument(int iProjectId, int iDocumentId)
        {
            // The select order fixes the row layout: index 0 is the name, 1 the file name and 2
            // the description, which is how PrintDocument and the saved-search listing read them.
            // Returns null when no row matches.
            DataTable dtResults = PWWrapper.CreateDataTableFromSQLSelect(string.Format("select o_itemname, o_filename, o_itemdesc from dms_doc where o_projectno={0} and o_itemno={1}", iProjectId, iDocumentId), "Document");
            return dtResults.Rows.Count > 0 ? dtResults.Rows[0] : null;
        }

        // COLUMN=value arguments as the columns and values that the attribute actions take
        public static void SplitAssignments(string[] assignments, out string[] columns, out string[] values)
        {
            columns = new string[assignments.Length];
            values = new string[assignments.Length];
            for (int i = 0; i < assignments.Length; i++)
            {
                // Each argument is split at its first '=', so every argument must contain one.
                // 'DESC=a=b' gives column DESC and value 'a=b', and 'DESC=' gives an empty value.
                // Both arrays keep the input order and length, so index i pairs a column with its
                // value.
                int iEquals = assignments[i].IndexOf('=');
                columns[i] = assignments[i].Substring(0, iEquals);
                values[i] = assignments[i].Substring(iEquals + 1);
            }
        }
    }
}
