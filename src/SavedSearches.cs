/*
 * Looks up the numeric ID of a saved search by name, using a native query export declared here
 * plus PWWrapper buffer helpers. The name may carry a folder path, which selects whose folder's
 * searches are queried. A personal lookup passes the current user's ID, and a shared one passes 0.
 * Each query fills a data buffer that is scanned row by row and then freed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

public class SavedSearches
{
    [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr aaApi_SQueryDataBufferSelectSubItems2(int lParQueryId, int lUserId, int lProjectId);

    /// <summary>
    /// Returns 0 when no search matches or the folder cannot be resolved. Example:
    /// "Projects\Alpha\Open Items" queries folder "Projects\Alpha" and matches "Open Items"; a bare
    /// "Open Items" has an empty folder part and takes the else branch.
    /// </summary>
    public static int GetSearchId(string sSearchName, bool bIsPersonal)
    {
        IntPtr buffer = IntPtr.Zero;
        int iSearchId = 0;

        string sFolderPath = Path.GetDirectoryName(sSearchName);
        string sJustSearchName = Path.GetFileName(sSearchName);
        if (!string.IsNullOrEmpty(sFolderPath))
        {
            int projectId = PWWrapper.aaApi_GetProjectIdByNamePath(sFolderPath);
            // A project ID of 0 or less means the folder path was not resolved, so no query runs
            // and 0 is returned.
            if (projectId > 0)
            {
                if (bIsPersonal)
                {
                    buffer = aaApi_SQueryDataBufferSelectSubItems2(0, PWWrapper.aaApi_GetCurrentUserId(), projectId);                    
                }
                else
                {
                    buffer = aaApi_SQueryDataBufferSelectSubItems2(0, 0, projectId);
                }

                int bufferCount = PWWrapper.aaApi_DmsDataBufferGetCount(buffer);
                for (int i = 0; i < bufferCount; i++)
                {
                    string sName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(buffer, 6, i);
                    int iId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, 1, i);

                    // Both sides are lowercased, so the comparison ignores case; string property 6
                    // is matched, numeric property 1 of the first matching row is returned.
                    if (sName.ToLower() == sJustSearchName.ToLower())
                    {
                        iSearchId = iId;
                        break;
                    }
                }
                // Runs after the loop, including after a break, so the buffer is freed whether or
                // not a match was found.
                PWWrapper.aaApi_DmsDataBufferFree(buffer);
            }
        }
        else
        {
            if (bIsPersonal)
            {
                buffer = aaApi_SQueryDataBufferSelectSubItems2(0, PWWrapper.aaApi_GetCurrentUserId(), 0);                
            }
            else
            {
                // Without a folder, a non-personal lookup uses the select-all query instead of a
                // project-scoped one.
                buffer = PWWrapper.aaApi_SQueryDataBufferSelectAll();
            }

            int bufferCount = PWWrapper.aaApi_DmsDataBufferGetCount(buffer);
            for (int i = 0; i < bufferCount; i++)
            {
                string sName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(buffer, 6, i);
                int iId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, 1, i);

                if (sName.ToLower() == sJustSearchName.ToLower())
                {
                    iSearchId = iId;
                    break;
                }
            }
            PWWrapper.aaApi_DmsDataBufferFree(buffer);
        }
        return iSearchId;
    }

}
