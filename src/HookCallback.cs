/*
 * Receives document-vault hook calls whose parameters arrive as unmanaged pointers, reads them
 * into the sequential structs declared here, and logs what they contain. For link-data create and
 * update events it goes further: it reads two attribute columns for the linked document and writes
 * them back as the document's name, file name and description. In the update path the document or
 * table must be selected through PWWrapper before its properties are read, because the property
 * calls take index 0 rather than an id. Each hook logs any exception with its message and stack
 * trace, and returns 2 on every path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlroLor
{
    /// <summary>
    /// Each public method has the same hook signature. aParam2 picks which struct ppDocsParam
    /// points to, and pResult is never written.
    /// </summary>
    public class HookCallback
    {

        #region Structures

        /// <summary>
        /// Field order and types must match the native block exactly, since Marshal.PtrToStructure
        /// copies fields in declaration order using the default sequential layout.
        /// </summary>
        public struct AADOCCREATE_PARAM 
        { 
	        public uint ulMask;					//mask
            public int lProjectId;						//projectId of the target project
	        public int lDocumentId;		//document identifier of the source document. -1 if not a copy
	        public int lFileType;				//soFILETYPE
	        public int lItemType;				//ait_document or ait_basket
	        public int lApplicationId;			//App id
	        public int lDepartmentId;			//Department (usergroup) id
	        /// <summary>
	        /// The lpctstr and pointer fields hold addresses, not text. CreateDocumentPostHook
	        /// reads them with Marshal.PtrToStringUni, which returns null for a zero pointer.
	        /// </summary>
	        public IntPtr lpctstrFileName;
	        public IntPtr lpctstrName;
	        public IntPtr lpctstrDesc;
	        public int lStorageId;				//storage profile id
	        public IntPtr lpctstrSourceFile;
	        public IntPtr lpctstrVersion;	        
	        public IntPtr lptstrWorkingFile;
	        public int lBufferSize;				
	        public uint ulFlags;				//adding flags
	        public int lWorkspaceProfileId;
	        /// <summary>
	        /// A bool field marshals by default as a 4-byte Win32 BOOL, so it takes four bytes in
	        /// the layout, not one.
	        /// </summary>
	        public bool bLeaveOut;
	        public int lAttributeId;				//attributeId of the target document
	        public IntPtr guidProject;
	        public IntPtr guidDocument;			
	        public IntPtr pMimeType;			
	        public uint handledRelations;	//files that can be handled inside the Hook Implementation.
        } 

        /// <summary>
        /// Read by CreateDocumentPostHook only when aParam2 is 1002. Only the name, description and
        /// file name pointers are used from it.
        /// </summary>
        public struct AADOCMOVE_PARAM 
        { 
	        public int ulMask;						//Masked that should be used by all parameter for params
	        public int lSourceProjectId;				//Source project identifier
	        public int lSourceDocumentId;	//Source document identifier
	        public int lTargetProjectId;				//Target project identifier
	        public int lTargetDocumentId;	//Target document identifier
	        public IntPtr lpctstrName;			
	        public IntPtr lpctstrDesc;			
	        public IntPtr lpctstrFileName;
	        public IntPtr lpctstrWorkdir;	
	        public uint ulFlags;					//Flags
        };

        /// <summary>
        /// docItem is embedded inline, not by pointer, so this struct is three consecutive ints:
        /// the linkage type, then the project id, then the document id.
        /// </summary>
        public struct AAEALINKAGE
        {
	        public int lLinkageType;			//Issue or Option or ...
	        public AaDocItem docItem;	//docitem pertains to a attribute of a table. So, it directly points to a attribute of a table.
        }

        /// <summary>
        /// lpLinkage points to an AAEALINKAGE. UpdateLinkDataPostHook dereferences it to find the
        /// project and document the attribute record belongs to.
        /// </summary>
        public struct AALINKDATA_HOOK_PARAM
        {
	        public uint uiMask;
	        public int lTableId;
	        public IntPtr lpLinkage;
	        public int lAttributeRecordId;
        }

        /// <summary>
        /// A project id and document id pair. It names one document in both the check-in array and
        /// the linkage struct.
        /// </summary>
        public struct AaDocItem
        {
            public int lProjectId;
            public int lDocumentId;
        }

        /// <summary>
        /// Header of the check-in parameter block. It is a uint and an int, 8 bytes, and is
        /// immediately followed in memory by iCount pointers, each to an AaDocItem.
        /// </summary>
        public struct AaDocumentsParam1
        {
            public uint uiMask;
            public int iCount;
        }

        #endregion

        #region Class Code

        private DataTable g_dtMappings = new DataTable();
        /// <summary>
        /// The select calls count as successful only when they return exactly this value. Any other
        /// return skips the property reads and updates that follow.
        /// </summary>
        private const int IDOK = 1;

        class EnvInfo
        {
            public string EnvName { get; set; }
            public SortedList<string,int> AttributeIdsByName { get; set; }
            public bool CreateRecord { get; set; }
        }

        #endregion

        #region Document Vault DLL Hook Functions

        /// <summary>
        /// These column names are passed to GetAttributeColumnValue and are also spliced into the
        /// SQL select in the 1031 branch, so they must exist as columns of the attribute table.
        /// </summary>
        private const string DOCUMENT_NAME_ATTR = "O_SUGGESTED_DOC_NAME";
        private const string DOCUMENT_DESC_ATTR = "O_DOC_DESCRIPTION";

        /// <summary>
        /// Reads the header, steps past it to the pointer array, copies iCount pointers, and reads
        /// each one into an AaDocItem to print its ids. For example, with iCount 3 it copies three
        /// pointers starting 8 bytes after ppDocsParam. A count of 0 gives an empty loop, and a
        /// negative count makes the array allocation throw, which the catch logs.
        /// </summary>
        public int CheckInDocumentPostHook(int hookId, int hookType,
            [In, Out] IntPtr ppDocsParam, int aParam2,
            ref int pResult)
        {
            try
            {
                AaDocumentsParam1 param = (AaDocumentsParam1)System.Runtime.InteropServices.Marshal.PtrToStructure(ppDocsParam, typeof(AaDocumentsParam1));
                // ToInt64 keeps the address arithmetic correct for both 32-bit and 64-bit
                // pointers. The offset is the header's marshalled size.
                IntPtr zpDocsArrayAdd = new IntPtr(ppDocsParam.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(param));
                IntPtr[] ppDocsArray = new IntPtr[param.iCount];
                // Copies pointer-sized values, so the native array must hold at least iCount
                // entries at that address.
                Marshal.Copy(zpDocsArrayAdd, ppDocsArray, 0, ppDocsArray.Length);
                for (int idx = 0; idx < ppDocsArray.Length; idx++)
                {
                    AaDocItem item = (AaDocItem)Marshal.PtrToStructure(ppDocsArray[idx], typeof(AaDocItem));
                    // Debug.WriteLine is conditional on the DEBUG symbol, so release builds
                    // produce no output from this loop.
                    Debug.WriteLine(string.Format("{0}: {1},{2}", idx, item.lProjectId, item.lDocumentId));
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the log rather than back to the native caller, so the hook
                // still returns its normal value.
                ELLERAUtilities.WriteLog(ex.Message);
                ELLERAUtilities.WriteLog(ex.StackTrace);
            }
            // Returned unconditionally, including after a caught exception.
            return 2;    
        }

        /// <summary>
        /// Only logs. aParam2 decides the layout: 1002 reads the move struct, 1000 or 1001 read the
        /// create struct, and any other value logs just the pre/post line. Nothing in the document
        /// is changed here.
        /// </summary>
        public int CreateDocumentPostHook(int hookId, int hookType,
            [In, Out]IntPtr ppDocsParam, int aParam2,
            ref int pResult)
        {
            try
            {
                // Any hookType other than the prehook value is logged as a posthook.
                if (hookType == (int)PWWrapper.HookTypes.AAPREHOOK)
                    ELLERAUtilities.WriteLog("Create Document Prehook");
                else
                    ELLERAUtilities.WriteLog("Create Document Posthook");

                // Reading ppDocsParam with the wrong struct would misread memory, so each aParam2
                // value is paired with one layout.
                if (aParam2 == 1002)
                {
                    // Move/CopyDocoument to a different project
                    AADOCMOVE_PARAM param = (AADOCMOVE_PARAM)Marshal.PtrToStructure(ppDocsParam, typeof(AADOCMOVE_PARAM));
                    // A zero string pointer becomes null, which string.Format prints as empty
                    // text.
                    ELLERAUtilities.WriteLog(string.Format("FileName: {0}", Marshal.PtrToStringUni(param.lpctstrFileName)));
                    ELLERAUtilities.WriteLog(string.Format("Name: {0}", Marshal.PtrToStringUni(param.lpctstrName)));
                    ELLERAUtilities.WriteLog(string.Format("Desc: {0}", Marshal.PtrToStringUni(param.lpctstrDesc)));
                }
                else if (aParam2 == 1000 || aParam2 == 1001)
                {
                    AADOCCREATE_PARAM param = (AADOCCREATE_PARAM)Marshal.PtrToStructure(ppDocsParam, typeof(AADOCCREATE_PARAM));
                    ELLERAUtilities.WriteLog(string.Format("SourceFileName: {0}", Marshal.PtrToStringUni(param.lpctstrSourceFile)));
                    ELLERAUtilities.WriteLog(string.Format("FileName: {0}", Marshal.PtrToStringUni(param.lpctstrFileName)));
                    ELLERAUtilities.WriteLog(string.Format("Name: {0}", Marshal.PtrToStringUni(param.lpctstrName)));
                    ELLERAUtilities.WriteLog(string.Format("Desc: {0}", Marshal.PtrToStringUni(param.lpctstrDesc)));
                    ELLERAUtilities.WriteLog(string.Format("ProjId: {0}, DocId: {1}, AttrId: {2}", param.lProjectId, param.lDocumentId, param.lAttributeId));
                    // Attribute values are only fetched when the create struct carries a positive
                    // attribute id. Zero or -1 logs that there are no attributes.
                    if (param.lAttributeId > 0)
                    {
                        ELLERAUtilities.WriteLog(string.Format("Name: {0}", PWWrapper.GetAttributeColumnValue(param.lProjectId, param.lDocumentId, DOCUMENT_NAME_ATTR)));
                        ELLERAUtilities.WriteLog(string.Format("Desc: {0}", PWWrapper.GetAttributeColumnValue(param.lProjectId, param.lDocumentId, DOCUMENT_DESC_ATTR)));
                    }
                    else
                    {
                        ELLERAUtilities.WriteLog("No attributes yet.");
                    }
                    ELLERAUtilities.WriteLog(string.Format("MimeType: {0}", Marshal.PtrToStringUni(param.pMimeType)));
                }
            }
            catch (Exception ex)
            {
                ELLERAUtilities.WriteLog(ex.Message);
                ELLERAUtilities.WriteLog(ex.StackTrace);
            }

            return 2;    
        }
        
        /// <summary>
        /// Handles aParam2 1030 and 1031; other values fall through and just return. Both branches
        /// find a project and document, take the name and description from the attribute columns,
        /// then select the document and make three separate modify calls: name, file name with the
        /// existing extension, and description. 1030 takes the ids from the linkage and reads
        /// values with GetAttributeColumnValue. 1031 queries the attribute table row by record id.
        /// </summary>
        public int UpdateLinkDataPostHook(int hookId, int hookType,
            [In, Out]IntPtr ppDocsParam, int aParam2,
            ref int pResult)
        {
            try
            {
                // Here the pre/post line is logged only inside each handled branch, unlike
                // CreateDocumentPostHook.
                if (aParam2 == 1030)
                {
                    if (hookType == (int)PWWrapper.HookTypes.AAPREHOOK)
                    ELLERAUtilities.WriteLog("Create Link Data Prehook");
                else
                    ELLERAUtilities.WriteLog("Create Link Data Posthook");

                    AALINKDATA_HOOK_PARAM param = (AALINKDATA_HOOK_PARAM)System.Runtime.InteropServices.Marshal.PtrToStructure(ppDocsParam, typeof(AALINKDATA_HOOK_PARAM));
                    // The linkage pointer is read straight after the header to get the document
                    // the new attribute record belongs to.
                    AAEALINKAGE linkage = (AAEALINKAGE)System.Runtime.InteropServices.Marshal.PtrToStructure(param.lpLinkage, typeof(AAEALINKAGE));
                    ELLERAUtilities.WriteLog(string.Format("ProjId: {0}, DocId: {1}, TableId: {2}, RecordId: {3}", linkage.docItem.lProjectId, linkage.docItem.lDocumentId, param.lTableId, param.lAttributeRecordId));

                    // Updates need both a positive table id and a positive record id. Otherwise it
                    // logs that no attributes exist yet.
                    if (param.lTableId > 0 && param.lAttributeRecordId > 0)
                    {
                        string name = PWWrapper.GetAttributeColumnValue(linkage.docItem.lProjectId, linkage.docItem.lDocumentId, DOCUMENT_NAME_ATTR);
                        string desc = PWWrapper.GetAttributeColumnValue(linkage.docItem.lProjectId, linkage.docItem.lDocumentId, DOCUMENT_DESC_ATTR);
                        ELLERAUtilities.WriteLog(string.Format("Name: {0}", name));
                        ELLERAUtilities.WriteLog(string.Format("Desc: {0}", desc));

                        // Attempt to update both Name and File Name
                        if (!string.IsNullOrEmpty(name))
                        {
                            int prjid = linkage.docItem.lProjectId;
                            int docid = linkage.docItem.lDocumentId;
                            if (prjid > 0 && docid > 0)
                            {
                                // The document must be selected first, because the file-name read
                                // below takes an index, not the project and document ids.
                                if (IDOK == PWWrapper.aaApi_SelectDocument(prjid, docid))
                                {
                                    // Index 0 reads from the document selected just before.
                                    string existingFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileName, 0);
                                    string existingExt = string.Empty;
                                    string newFileName = string.Empty;
                                    
                                    if (!string.IsNullOrEmpty(existingFileName))
                                        existingExt = Path.GetExtension(existingFileName);
                                    
                                    // The comparison ignores case. For an existing file "plan.dgn"
                                    // and name "Level 1", the result is "Level 1.dgn". For the
                                    // name "Level 1.DGN" the name is kept unchanged. With no
                                    // existing file name the extension is empty, EndsWith("") is
                                    // true, and the name is used as is.
                                    if (!name.ToLower().EndsWith(existingExt.ToLower()))
                                        newFileName = string.Format("{0}{1}", name, existingExt);
                                    else
                                        newFileName = name;

                                    // Update Name first
                                    if (PWWrapper.aaApi_ModifyDocument(prjid, docid, 0, 0, 0, 0, 0, null, name, null))
                                    {
                                        ELLERAUtilities.WriteLog(string.Format("Updated name to '{0}' OK", name));
                                    }
                                    else
                                    {
                                        ELLERAUtilities.WriteLog(string.Format("Error updating name to '{0}' Error: {1}", name, PWWrapper.aaApi_GetLastErrorId()));
                                    }

                                    // Update the file name
                                    if (!string.IsNullOrEmpty(newFileName))
                                    {

                                        // Builds a character class from the platform's invalid
                                        // file-name characters, escaped so that characters like
                                        // backslash stay literal inside the brackets. For example,
                                        // "A/B:C.dgn" becomes "A_B_C.dgn". Only the file name is
                                        // cleaned; the document name was written as given.
                                        Regex rxInvalidFileChars = new Regex(string.Format("[{0}]",
                                            Regex.Escape(new string(Path.GetInvalidFileNameChars()))),
                                            RegexOptions.Compiled);
                                        
                                        newFileName = rxInvalidFileChars.Replace(newFileName, "_");
                                        
                                        if (PWWrapper.aaApi_ModifyDocument(prjid, docid, 0, 0, 0, 0, 0, newFileName, null, null))
                                        {
                                            ELLERAUtilities.WriteLog(string.Format("Updated file name to '{0}' OK", newFileName));
                                        }
                                        else
                                        {
                                            ELLERAUtilities.WriteLog(string.Format("Error updating file name to '{0}' Error: {1}", newFileName, PWWrapper.aaApi_GetLastErrorId()));
                                        }
                                    }

                                    // Update Desc
                                    if (!string.IsNullOrEmpty(desc))
                                    {
                                        // The description is written last and independently, so it
                                        // is still attempted after a failed name or file-name
                                        // update.
                                        if (PWWrapper.aaApi_ModifyDocument(prjid, docid, 0, 0, 0, 0, 0, null, null, desc))
                                        {
                                            ELLERAUtilities.WriteLog(string.Format("Updated desc to '{0}' OK", desc));
                                        }
                                        else
                                        {
                                            ELLERAUtilities.WriteLog(string.Format("Error updating desc to '{0}' Error: {1}", desc, PWWrapper.aaApi_GetLastErrorId()));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ELLERAUtilities.WriteLog("No attributes yet.");
                    }
                }
                else if (aParam2 == 1031)
                {
                    if (hookType == (int)PWWrapper.HookTypes.AAPREHOOK)
                    ELLERAUtilities.WriteLog("Update Link Data Prehook");
                else
                    ELLERAUtilities.WriteLog("Update Link Data Posthook");

                    // Unlike the 1030 branch, the linkage pointer here is only read for logging.
                    // The ids come from the attribute table row.
                    AALINKDATA_HOOK_PARAM param = (AALINKDATA_HOOK_PARAM)System.Runtime.InteropServices.Marshal.PtrToStructure(ppDocsParam, typeof(AALINKDATA_HOOK_PARAM));
                    if (param.lTableId > 0 && param.lAttributeRecordId > 0)
                    {
                        // A zero linkage pointer is tolerated in this branch, since the linkage is
                        // not needed to find the document.
                        if (param.lpLinkage != IntPtr.Zero)
                        {
                            AAEALINKAGE linkage = (AAEALINKAGE)Marshal.PtrToStructure(param.lpLinkage, typeof(AAEALINKAGE));
                            ELLERAUtilities.WriteLog(string.Format("ProjId: {0}, DocId: {1}", linkage.docItem.lProjectId, linkage.docItem.lDocumentId));
                        }
                        // The table must be selected so its name can be read at index 0 and used
                        // as the table in the query.
                        if (IDOK == PWWrapper.aaApi_SelectTable(param.lTableId))
                        {
                            string strName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.Name, 0);
                            // Column order in the select fixes the row indexes used below: 0 is
                            // the name, 1 the description, 2 the project number, and 3 the
                            // document number. Only rows whose a_attrno equals the record id
                            // match.
                            DataTable dtResults = PWWrapper.CreateDataTableFromSQLSelect(string.Format("select {0}, {1}, o_projectno, o_itemno from {2} where a_attrno={3}", DOCUMENT_NAME_ATTR, DOCUMENT_DESC_ATTR, strName, param.lAttributeRecordId), "Attr");
                            // With no matching row nothing is logged or updated. With several
                            // rows, only the first is used.
                            if (dtResults.Rows.Count > 0)
                            {
                                ELLERAUtilities.WriteLog(string.Format("Name: {0}, Desc: {1}, ProjNo: {2}, DocNo: {3}", dtResults.Rows[0][0].ToString(), dtResults.Rows[0][1].ToString(), dtResults.Rows[0][2].ToString(), dtResults.Rows[0][3].ToString()));
                                // Attempt to update both Name and File Name
                                try
                                {
                                    string name = dtResults.Rows[0][0].ToString();
                                    string desc = dtResults.Rows[0][1].ToString();
                                    // These direct casts need the columns to come back boxed as
                                    // Int32. DBNull or another numeric type throws
                                    // InvalidCastException, which the inner catch logs, skipping
                                    // all updates.
                                    int prjid = (int)dtResults.Rows[0][2];
                                    int docid = (int)dtResults.Rows[0][3];
                                    if (!string.IsNullOrEmpty(name))
                                    {
                                        if (prjid > 0 && docid > 0)
                                        {
                                            // Same selection requirement as in the 1030 branch:
                                            // the file-name read below depends on this select
                                            // succeeding.
                                            if (IDOK == PWWrapper.aaApi_SelectDocument(prjid, docid))
                                            {
                                                string existingFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileName, 0);
                                                string existingExt = string.Empty;
                                                string newFileName = string.Empty;

                                                if (!string.IsNullOrEmpty(existingFileName))
                                                    existingExt = Path.GetExtension(existingFileName);

                                                // Same extension rule as the 1030 branch. The
                                                // existing extension is appended unless the name
                                                // already ends with it, ignoring case.
                                                if (!name.ToLower().EndsWith(existingExt.ToLower()))
                                                    newFileName = string.Format("{0}{1}", name, existingExt);
                                                else
                                                    newFileName = name;

                                                // Update Name first
                                                if (PWWrapper.aaApi_ModifyDocument(prjid, docid, 0, 0, 0, 0, 0, null, name, null))
                                                {
                                                    ELLERAUtilities.WriteLog(string.Format("Updated name to '{0}' OK", name));
                                                }
                                                else
                                                {
                                                    ELLERAUtilities.WriteLog(string.Format("Error updating name to '{0}' Error: {1}", name, PWWrapper.aaApi_GetLastErrorId()));
                                                }

                                                // Update the file name
                                                if (!string.IsNullOrEmpty(newFileName))
                                                {

                                                    // Same cleaning as the 1030 branch: each invalid
                                                    // file-name character is replaced with an underscore
                                                    // before the file name is written.
                                                    Regex rxInvalidFileChars = new Regex(string.Format("[{0}]",
                                                        Regex.Escape(new string(Path.GetInvalidFileNameChars()))),
                                                        RegexOptions.Compiled);

                                                    newFileName = rxInvalidFileChars.Replace(newFileName, "_");

                                                    if (PWWrapper.aaApi_ModifyDocument(prjid, docid, 0, 0, 0, 0, 0, newFileName, null, null))
                                                    {
                                                        ELLERAUtilities.WriteLog(string.Format("Updated file name to '{0}' OK", newFileName));
                                                    }
                                                    else
                                                    {
                                                        ELLERAUtilities.WriteLog(string.Format("Error updating file name to '{0}' Error: {1}", newFileName, PWWrapper.aaApi_GetLastErrorId()));
                                                    }
                                                }

                                                // Update the desc
                                                if (!string.IsNullOrEmpty(desc))
                                                {
                                                    if (PWWrapper.aaApi_ModifyDocument(prjid, docid, 0, 0, 0, 0, 0, null, null, desc))
                                                    {
                                                        ELLERAUtilities.WriteLog(string.Format("Updated desc to '{0}' OK", desc));
                                                    }
                                                    else
                                                    {
                                                        ELLERAUtilities.WriteLog(string.Format("Error updating desc to '{0}' Error: {1}", desc, PWWrapper.aaApi_GetLastErrorId()));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The inner catch records message and stack trace in a single
                                    // log entry and lets the hook return normally.
                                    ELLERAUtilities.WriteLog(string.Format("Exception: {0}\n{1}", ex.Message, ex.StackTrace));
                                }

                            }
                        }
                    }
                    else
                    {
                        ELLERAUtilities.WriteLog("No attributes yet.");
                    }
                }

            }
            catch (Exception ex)
            {
                ELLERAUtilities.WriteLog(ex.Message);
                ELLERAUtilities.WriteLog(ex.StackTrace);
            }

            // Same fixed return as the other hooks, whether or not any update succeeded.
            return 2;
        }
        #endregion

    }
}
