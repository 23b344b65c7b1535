/*
 * Wraps native project and document search exports from a 32-bit and a 64-bit DLL and turns their
 * results into managed collections. Each search method picks the DLL through Is64Bit and passes
 * criteria as strings, flags and parallel name/value arrays. The native side returns a count plus
 * pointers to int arrays and string arrays that line up index by index. The int buffers are copied
 * into managed arrays and freed with FreeCoTaskMem, then each index becomes one SortedList entry
 * or DataRow. Optional project paths come from PWWrapper, and several methods log a failing native
 * call through ELLERAUtilities and rethrow it.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Static facade with no instance state, so calls share nothing but the native libraries. Every
/// public search follows the same order: build input arrays, call the 32-bit or 64-bit import,
/// build an empty result shape, and fill it only when the count is positive. A caller always gets a
/// result object back, possibly empty, unless the native call throws. The returned tables keep the
/// same column layout whether or not rows were found.
/// </summary>
public class PWSearch
{
    // Search Engine wrapper functions
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByProperties(String sProjectType, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] propertyNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] propertyValues, int size, out IntPtr ppProjects, out int iCountP);
    /// <summary>
    /// Binds the same export name in the 64-bit library. The managed parameter list must stay
    /// identical to the 32-bit import, because callers pass the same arguments to either one
    /// depending on Is64Bit.
    /// </summary>
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForProjectsByProperties", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByPropertiesX64(String sProjectType, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] propertyNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] propertyValues, int size, out IntPtr ppProjects, out int iCountP);

    /// <summary>
    /// Project search by a name pattern. Like the property search, it reports its results only
    /// through ppProjects and iCountP. GetListOfProjectsFromName ignores the int return value and
    /// relies on iCountP alone.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByName(String sProjectName, out IntPtr ppProjects, out int iCountP);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForProjectsByName", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByNameX64(String sProjectName, out IntPtr ppProjects, out int iCountP);

    /// <summary>
    /// Resolves a saved search name to its numeric id. The query-name wrappers treat any value
    /// above zero as found. Zero or a negative value makes them log a debug line and return a
    /// column-less DataTable.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int GetSavedSearchId(String sSearchName);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "GetSavedSearchId", CharSet = CharSet.Unicode)]
    private static extern int GetSavedSearchIdX64(String sSearchName);

    /// <summary>
    /// Returns every project under iParentProjectId as eight parallel native int buffers and three
    /// managed string arrays. The int buffers hold project, class, instance, environment, workflow,
    /// parent, storage and is-parent values. The string arrays hold names, descriptions and codes.
    /// All eleven arrays are indexed 0..iCountP-1 together.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByTree(int iParentProjectId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForProjectsByTree", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByTreeX64(int iParentProjectId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);

    /// <summary>
    /// Same output layout as the tree search, filtered by a numeric class id. GetAllProjectsByClass
    /// resolves that id from a class name first. Any change to this out-parameter order must be
    /// mirrored in the X64 import and in the row-filling code.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByClassId(int iClassId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForProjectsByClassId", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByClassIdX64(int iClassId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);

    /// <summary>
    /// Tree search variant whose results feed GetAllEmptyProjectsInBranch. The output arrays and
    /// their order match SearchForProjectsByTree exactly, so the same row-building code applies.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByTreeForEmptyFolders(int iParentProjectId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForProjectsByTreeForEmptyFolders", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByTreeForEmptyFoldersX64(int iParentProjectId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);

    /// <summary>
    /// Tree search with an extra iEnvironmentId filter placed right after the parent id. Apart from
    /// that one input, its signature matches the other tree searches.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByTreeAndEnvironment(int iParentProjectId, int iEnvironmentId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForProjectsByTreeAndEnvironment", CharSet = CharSet.Unicode)]
    private static extern int SearchForProjectsByTreeAndEnvironmentX64(int iParentProjectId, int iEnvironmentId, out IntPtr ppProjects, out IntPtr ppComponentClassIds, out IntPtr ppComponentInstanceIds, out IntPtr ppEnvironmentIds, out IntPtr ppWorkflowIds, out IntPtr ppParentIds, out IntPtr ppStorageIds, out IntPtr ppIsParent, out string[] arProjectNames, out string[] arProjectDescriptions, out string[] arProjectCodes, out int iCountP);

    /// <summary>
    /// Document search that returns the match count as its int result. It fills three native int
    /// buffers (projects, document ids, version sequence numbers) and six string arrays. Every
    /// array is indexed by the same match position.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocuments(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocuments", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions);

    /// <summary>
    /// The managed name differs from the native export named in EntryPoint. It adds workflow, state
    /// and storage id buffers, and returns file sizes and mime types as string arrays. The caller
    /// parses the file sizes into UInt64.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", EntryPoint = "SearchForDocsReturnWFStateSizeStorageMimeType", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsReturningWorkflowStateSizesAsStrings(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out IntPtr ppStorageIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes, out string[] arMimeTypes);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocsReturnWFStateSizeStorageMimeType", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsReturningWorkflowStateSizesAsStringsX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out IntPtr ppStorageIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes, out string[] arMimeTypes);

    /// <summary>
    /// Saved-search counterpart of the workflow/state/size search. It takes only a query id, and
    /// its outputs are ordered exactly as in the criteria-based version.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", EntryPoint = "SearchForDocsByQueryIdReturnWFStateSizesStorageMimeType", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryIdReturningWorkflowStateSizesAsStrings(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out IntPtr ppStorageIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes, out string[] arMimeTypes);
    /// <summary>
    /// Binds a different 64-bit export with a shorter output list: there is no storage id buffer
    /// and no mime type array. The methods here call the import that follows instead.
    /// </summary>
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsByQueryIdReturningWorkflowStateSizesAsStrings", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryIdReturningWorkflowStateSizesAsStringsX64_Old(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes);
    /// <summary>
    /// 64-bit binding whose EntryPoint matches the 32-bit query-id import above. This lets
    /// SearchForDocumentsByQueryIdReturningWorkflowsStatesFileSizes pass the same out arguments on
    /// both platforms.
    /// </summary>
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocsByQueryIdReturnWFStateSizesStorageMimeType", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryIdReturningWorkflowStateSizesAsStringsX64(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out IntPtr ppStorageIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes, out string[] arMimeTypes);

    /// <summary>
    /// Adds three string filters to the document search: sStates, a comma-separated list of state
    /// ids built by the caller, and two update-date bounds passed through as text. Dates are not
    /// parsed or checked on the managed side.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndDates(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, String sStates, String sUpdatedAfter, String sUpdatedBefore, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSequenceNums, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arDocumentVersions);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsWithStatesAndDates", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndDatesX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, String sStates, String sUpdatedAfter, String sUpdatedBefore, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSequenceNums, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arDocumentVersions);

    /// <summary>
    /// Also asks for extra attribute columns. arReturnColumns with iReturnColumnsSize names them,
    /// and sDelimiter separates their values. Each match comes back as one string in
    /// arAttributeColumnValues, with values in the same order as arReturnColumns. No version
    /// sequence buffer is returned here.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndDatesAndReturnColumns(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, String sStates, String sUpdatedAfter, String sUpdatedBefore, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arReturnColumns, int iReturnColumnsSize, String sDelimiter, out IntPtr ppProjects, out IntPtr ppDocumentIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arDocumentVersions, out string[] arAttributeColumnValues);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsWithStatesAndDatesAndReturnColumns", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndDatesAndReturnColumnsX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, String sStates, String sUpdatedAfter, String sUpdatedBefore, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arReturnColumns, int iReturnColumnsSize, String sDelimiter, out IntPtr ppProjects, out IntPtr ppDocumentIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arDocumentVersions, out string[] arAttributeColumnValues);

    /// <summary>
    /// Same shape as the return-columns search above but bound to a separate export. Its date
    /// bounds are named as document update dates.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, String sStates, String sDocUpdatedAfter, String sDocUpdatedBefore, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arReturnColumns, int iReturnColumnsSize, String sDelimiter, out IntPtr ppProjects, out IntPtr ppDocumentIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arDocumentVersions, out string[] arAttributeColumnValues);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumnsX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, String sStates, String sDocUpdatedAfter, String sDocUpdatedBefore, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arReturnColumns, int iReturnColumnsSize, String sDelimiter, out IntPtr ppProjects, out IntPtr ppDocumentIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arDocumentVersions, out string[] arAttributeColumnValues);

    /// <summary>
    /// Runs a saved search by id and returns the project and document id buffers plus six string
    /// arrays. It has no version sequence or workflow outputs.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryId(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsByQueryId", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryIdX64(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions);

    /// <summary>
    /// Lean document search that returns only two native int buffers, project ids and document ids.
    /// No string arrays come back, so the caller can fill just those two columns.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsMinMemory(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsMinMemory", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsMinMemoryX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds);

    /// <summary>
    /// Saved-search counterpart of the lean search, again returning only project and document id
    /// buffers.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryIdMinMemory(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsByQueryIdMinMemory", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsByQueryIdMinMemoryX64(int iQueryId, out IntPtr ppProjects, out IntPtr ppDocumentIds);

    /// <summary>
    /// Document search returning version sequence, original number and storage id buffers, plus
    /// file names and mime types as string arrays. GUIDs, names and descriptions are not returned
    /// by this export.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsReturnFileNamesOriginalNos(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppOriginalNumbers, out IntPtr ppStorageIds, out string[] arDocumentFileNames, out string[] arMimeTypes);
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocumentsReturnFileNamesOriginalNos", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsReturnFileNamesOriginalNosX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppOriginalNumbers, out IntPtr ppStorageIds, out string[] arDocumentFileNames, out string[] arMimeTypes);

    /// <summary>
    /// Spatial document search in the 64-bit library. It adds a latitude/longitude bounding box,
    /// given as min and max pairs, and a second-pass flag. Its outputs match the
    /// workflow/state/size search.
    /// </summary>
    [DllImport("PWSearchWrapperX64.dll", EntryPoint = "SearchForDocsWithSpatial", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocsWithSpatialX64(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, Double dLatitudeMin, Double dLongitudeMin, Double dLatitudeMax, Double dLongitudeMax, bool bSpatialSecondPass, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out IntPtr ppStorageIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes, out string[] arMimeTypes);
    /// <summary>
    /// 32-bit binding of the spatial search. Its parameter order must stay identical to the X64
    /// declaration above, because the wrapper passes the same arguments to both.
    /// </summary>
    [DllImport("PWSearchWrapper.dll", CharSet = CharSet.Unicode)]
    private static extern int SearchForDocsWithSpatial(int iProjectId, bool bIncludeSubFolders, String sFullTextSearchString, bool bWholePhrase, bool bAnyWord, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeNames, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] arAttributeValues, int size, Double dLatitudeMin, Double dLongitudeMin, Double dLatitudeMax, Double dLongitudeMax, bool bSpatialSecondPass, out IntPtr ppProjects, out IntPtr ppDocumentIds, out IntPtr ppVersionSeqNumbers, out IntPtr ppWorkflowIds, out IntPtr ppStateIds, out IntPtr ppStorageIds, out string[] arDocumentGuidStrings, out string[] arDocumentNames, out string[] arDocumentFileNames, out string[] arDocumentDescriptions, out string[] arDocumentUpdateDates, out string[] arVersions, out string[] arFileSizes, out string[] arMimeTypes);


    /// <summary>
    /// Selects which native library a search calls. This is decided by the bitness of the current
    /// process, not of the operating system.
    /// </summary>
    public static bool Is64Bit()
    {
        // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one. A 32-bit process on a 64-bit
        // OS therefore still loads PWSearchWrapper.dll.
        return IntPtr.Size == 8;
    }

    /// <summary>
    /// Copies iCount ints from a native buffer into a new managed array and then releases the
    /// buffer. Each native pointer may go through this helper only once, because the second free
    /// would target memory already released. The buffer must come from the COM task allocator.
    /// </summary>
    private static void MarshalUnmananagedIntArrayToManagedIntArray(IntPtr pUnmanagedIntArray, int iCount, out int[] ManagedIntArray)
    {
        ManagedIntArray = new int[iCount];
        // The copy must finish before the free below. Reversing the two steps would read released
        // memory. iCount must not exceed the number of ints the native side wrote.
        Marshal.Copy(pUnmanagedIntArray, ManagedIntArray, 0, iCount);
        // After this call the IntPtr still holds the old address. Callers must not read or free it
        // again.
        Marshal.FreeCoTaskMem(pUnmanagedIntArray);
    }

    /// <summary>
    /// Finds projects whose properties match every pair in slProps within class sClassType, and
    /// keys the result by project id. The value is the project's name path when bGetPath is set,
    /// otherwise an empty string. The returned SortedList orders projects by ascending id.
    /// </summary>
    public static SortedList<int, string> GetListOfRichProjectsFromProperties(string sClassType, SortedList<string, string> slProps, bool bGetPath)
    {
        SortedList<int, string> slProjects = new SortedList<int, string>();

        // Both arrays have exactly slProps.Count slots. With an empty slProps, zero-length arrays
        // and a size of 0 are passed.
        string[] names = new string[slProps.Count];
        string[] values = new string[slProps.Count];

        // SortedList copies keys and values in the same sorted key order, so names[i] still pairs
        // with values[i]. For example, {Code=A1, Area=North} becomes names [Area, Code] and values
        // [North, A1].
        slProps.Keys.CopyTo(names, 0);
        slProps.Values.CopyTo(values, 0);

        IntPtr ppProjects = IntPtr.Zero;
        int iCountP = 0;

        try
        {
            if (Is64Bit())
            {
                SearchForProjectsByPropertiesX64(sClassType, names, values, slProps.Count, out ppProjects, out iCountP);
            }
            else
            {
                SearchForProjectsByProperties(sClassType, names, values, slProps.Count, out ppProjects, out iCountP);
            }

            // A zero count or a null buffer leaves the result empty. Nothing is freed in that
            // case.
            if (iCountP > 0 && ppProjects != IntPtr.Zero)
            {
                int[] managedProjectIds = new int[iCountP];
                Marshal.Copy(ppProjects, managedProjectIds, 0, iCountP);
                foreach (int projId in managedProjectIds)
                {
                    // A project id reported twice is added once. Without this check SortedList.Add
                    // would throw ArgumentException on the duplicate key.
                    if (!slProjects.ContainsKey(projId))
                    {
                        if (bGetPath)
                        {
                            // Each path lookup is a separate PWWrapper call, so with bGetPath set
                            // the cost grows with the number of distinct matches.
                            slProjects.Add(projId, PWWrapper.GetProjectNamePath(projId));
                        }
                        else
                        {
                            slProjects.Add(projId, String.Empty);
                        }
                    }
                }

                // Frees the id buffer only after every id has been read into managedProjectIds.
                Marshal.FreeCoTaskMem(ppProjects);
            }
        }
        catch (Exception ex)
        {
            // Logs the message and stack trace, then rethrows with the original stack preserved,
            // so the caller still sees the failure.
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        return slProjects;
    }

    /// <summary>
    /// Name-pattern counterpart of the property search, with the same SortedList shape and
    /// de-duplication. There is no try/catch here, so a native or path-lookup failure propagates
    /// without being logged.
    /// </summary>
    public static SortedList<int, string> GetListOfProjectsFromName(string sNamePattern, bool bGetPath)
    {
        SortedList<int, string> listProjects = new SortedList<int, string>();

        IntPtr ppProjects = IntPtr.Zero;
        int iCountP = 0;

        if (Is64Bit())
            SearchForProjectsByNameX64(sNamePattern, out ppProjects, out iCountP);
        else
            SearchForProjectsByName(sNamePattern, out ppProjects, out iCountP);


        // Same guard as the property search: results are read only when both a positive count and
        // a non-null buffer come back.
        if (iCountP > 0 && ppProjects != IntPtr.Zero)
        {
            int[] managedProjectIds = new int[iCountP];
            Marshal.Copy(ppProjects, managedProjectIds, 0, iCountP);
            foreach (int projId in managedProjectIds)
            {
                if (!listProjects.ContainsKey(projId))
                {
                    if (bGetPath)
                    {
                        listProjects.Add(projId, PWWrapper.GetProjectNamePath(projId));
                    }
                    else
                    {
                        listProjects.Add(projId, String.Empty);
                    }
                }
            }

            Marshal.FreeCoTaskMem(ppProjects);
        }

        return listProjects;
    }

    /// <summary>
    /// Lists every project of the named class as a DataTable with one row per project. It can also
    /// build a backslash-separated path for each row from parent links found within the same table.
    /// The class name is turned into an id before the native search runs.
    /// </summary>
    public static DataTable GetAllProjectsByClass(string sClassName, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pComponentClassIds = IntPtr.Zero;
        IntPtr pComponentInstanceIds = IntPtr.Zero;
        IntPtr pEnvironmentIds = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pParentIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        IntPtr pIsParent = IntPtr.Zero;

        int iCountP = 0;
        string[] arProjectNames = null;
        string[] arProjectDescriptions = null;
        string[] arProjectCodes = null;

        // The id returned here goes straight to the native search. What an unknown class name
        // yields depends on PWWrapper.
        int classId = PWWrapper.GetClassIdFromClassName(sClassName);

        if (Is64Bit())
            SearchForProjectsByClassIdX64(classId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);
        else
            SearchForProjectsByClassId(classId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);


        // The column set is shared by all four project-table methods. Later code addresses these
        // columns by name, so renaming one means updating every assignment and the path walk.
        DataTable dtProjects = new DataTable("Projects");
        dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        // DataColumnCollection lookup by name falls back to a case-insensitive match, so
        // "ProjectId" resolves to the ProjectID column. This key is what lets Rows.Find locate
        // parents by id below.
        keys[0] = dtProjects.Columns["ProjectId"];
        dtProjects.PrimaryKey = keys;

        // With a zero count the table is returned with its columns and key but no rows, and none
        // of the native buffers are read.
        if (iCountP > 0)
        {
            Debug.WriteLine(String.Format("Found {0} projects", iCountP));
            Console.WriteLine(String.Format("Found {0} projects", iCountP));

            int[] iProjects = new int[iCountP];
            // Each helper call replaces the array allocated on the previous line with a fresh copy
            // and frees that native buffer. All eight buffers are released this way, one call
            // each.
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] classIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentClassIds, iCountP, out classIds);
            int[] instanceIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentInstanceIds, iCountP, out instanceIds);
            int[] envIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pEnvironmentIds, iCountP, out envIds);
            int[] workflowIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out workflowIds);
            int[] parentIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pParentIds, iCountP, out parentIds);
            int[] storageIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out storageIds);
            int[] isParent = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pIsParent, iCountP, out isParent);

            // Row i combines entry i from all eleven arrays. The string arrays must hold at least
            // iCountP entries, or indexing throws.
            for (int i = 0; i < iCountP; i++)
            {
                DataRow drCurrent = dtProjects.NewRow();
                drCurrent["ProjectID"] = iProjects[i];
                drCurrent["ClassID"] = classIds[i];
                drCurrent["InstanceID"] = instanceIds[i];
                drCurrent["EnvironmentID"] = envIds[i];
                drCurrent["WorkflowID"] = workflowIds[i];
                drCurrent["ParentID"] = parentIds[i];
                drCurrent["StorageID"] = storageIds[i];
                drCurrent["IsParent"] = isParent[i];
                drCurrent["ProjectName"] = arProjectNames[i];
                drCurrent["ProjectDescription"] = arProjectDescriptions[i];
                drCurrent["ProjectCode"] = arProjectCodes[i];

                try
                {
                    // A row whose ProjectID repeats one already added violates the primary key,
                    // and Add throws. The catch logs it to Debug and leaves that row out, so the
                    // table can hold fewer than iCountP rows.
                    dtProjects.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Paths are built only after every row is in the table, because a row's ancestors may
            // appear later in the native order.
            if (bGetPath)
            {
                Debug.WriteLine("Filling paths...");
                Console.WriteLine("Filling paths...");

                foreach (DataRow currentRow in dtProjects.Rows)
                {
                    StringBuilder sPWPath = new StringBuilder();
                    // The path starts as the row's own name, and ancestor names are prepended with
                    // a backslash.
                    sPWPath.Append(currentRow["ProjectName"].ToString());

                    // A ParentID of zero or less marks a top-level row, whose path is just its own
                    // name.
                    if (((int)currentRow["ParentID"]) > 0)
                    {
                        // Worked example: rows Root(10, parent 0), Sub(20, parent 10) and Leaf(30,
                        // parent 20) give Leaf the path "Sub\Leaf" here. The loop then adds Root
                        // to get "Root\Sub\Leaf".
                        DataRow parentRow = dtProjects.Rows.Find(currentRow["ParentID"]);
                        if (parentRow != null)
                        {
                            sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            // Climbs until an ancestor has ParentID zero or less. The path always
                            // ends at the highest ancestor found in this table.
                            while ((int)parentRow["ParentID"] > 0)
                            {
                                parentRow = dtProjects.Rows.Find(parentRow["ParentID"]);
                                // An ancestor missing from the table, such as one outside the
                                // searched class, stops the climb. The path then begins at the
                                // last ancestor that was found.
                                if (parentRow == null)
                                {
                                    break;
                                }
                                sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            }
                        }
                    }

                    currentRow["PWPath"] = sPWPath.ToString();
                }
            }
        }

        return dtProjects;
    }
    /// <summary>
    /// Lists every project below iParentProjectId as the same DataTable shape as
    /// GetAllProjectsByClass, with optional table-local paths. Unlike the class search, it writes
    /// no count or progress messages.
    /// </summary>
    public static DataTable GetAllProjectsInBranch(int iParentProjectId, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pComponentClassIds = IntPtr.Zero;
        IntPtr pComponentInstanceIds = IntPtr.Zero;
        IntPtr pEnvironmentIds = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pParentIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        IntPtr pIsParent = IntPtr.Zero;

        int iCountP = 0;
        string[] arProjectNames = null;
        string[] arProjectDescriptions = null;
        string[] arProjectCodes = null;

        // Only the parent id is passed. The tree search returns the descendants, and callers get
        // them in the order the native side produced.
        if (Is64Bit())
            SearchForProjectsByTreeX64(iParentProjectId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);
        else
            SearchForProjectsByTree(iParentProjectId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);


        DataTable dtProjects = new DataTable("Projects");
        dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtProjects.Columns["ProjectId"];
        // Primary key on ProjectID, resolved case-insensitively as above. Rows.Find in the path
        // walk depends on it.
        dtProjects.PrimaryKey = keys;

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] classIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentClassIds, iCountP, out classIds);
            int[] instanceIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentInstanceIds, iCountP, out instanceIds);
            int[] envIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pEnvironmentIds, iCountP, out envIds);
            int[] workflowIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out workflowIds);
            int[] parentIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pParentIds, iCountP, out parentIds);
            int[] storageIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out storageIds);
            int[] isParent = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pIsParent, iCountP, out isParent);

            // One row per returned index. The string arrays are read without a length check, so
            // they must match iCountP.
            for (int i = 0; i < iCountP; i++)
            {
                DataRow drCurrent = dtProjects.NewRow();
                drCurrent["ProjectID"] = iProjects[i];
                drCurrent["ClassID"] = classIds[i];
                drCurrent["InstanceID"] = instanceIds[i];
                drCurrent["EnvironmentID"] = envIds[i];
                drCurrent["WorkflowID"] = workflowIds[i];
                drCurrent["ParentID"] = parentIds[i];
                drCurrent["StorageID"] = storageIds[i];
                drCurrent["IsParent"] = isParent[i];
                drCurrent["ProjectName"] = arProjectNames[i];
                drCurrent["ProjectDescription"] = arProjectDescriptions[i];
                drCurrent["ProjectCode"] = arProjectCodes[i];

                try
                {
                    dtProjects.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            if (bGetPath)
            {
                // When the branch root's own parent is not in the results, each path begins at the
                // topmost project that was returned rather than at the repository root.
                foreach (DataRow currentRow in dtProjects.Rows)
                {
                    StringBuilder sPWPath = new StringBuilder();
                    sPWPath.Append(currentRow["ProjectName"].ToString());

                    if (((int)currentRow["ParentID"]) > 0)
                    {
                        // Parents are looked up only among the returned rows, so no PWWrapper call
                        // is made per project.
                        DataRow parentRow = dtProjects.Rows.Find(currentRow["ParentID"]);
                        if (parentRow != null)
                        {
                            sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            while ((int)parentRow["ParentID"] > 0)
                            {
                                parentRow = dtProjects.Rows.Find(parentRow["ParentID"]);
                                if (parentRow == null)
                                {
                                    break;
                                }
                                sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            }
                        }
                    }

                    currentRow["PWPath"] = sPWPath.ToString();
                }
            }
        }

        return dtProjects;
    }

    /// <summary>
    /// Branch listing restricted to iEnvironmentId. The output table, key and path building match
    /// GetAllProjectsInBranch, and it also writes the count and progress to Debug and the console.
    /// </summary>
    public static DataTable GetAllProjectsInBranchWithEnvironment(int iParentProjectId, int iEnvironmentId, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pComponentClassIds = IntPtr.Zero;
        IntPtr pComponentInstanceIds = IntPtr.Zero;
        IntPtr pEnvironmentIds = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pParentIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        IntPtr pIsParent = IntPtr.Zero;

        int iCountP = 0;
        string[] arProjectNames = null;
        string[] arProjectDescriptions = null;
        string[] arProjectCodes = null;

        // The environment id goes to the native call right after the parent id. The EnvironmentID
        // column then shows what the native side reported for each row.
        if (Is64Bit())
            SearchForProjectsByTreeAndEnvironmentX64(iParentProjectId, iEnvironmentId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);
        else
            SearchForProjectsByTreeAndEnvironment(iParentProjectId, iEnvironmentId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);

        DataTable dtProjects = new DataTable("Projects");
        dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtProjects.Columns["ProjectId"];
        // ProjectID key, needed both to reject repeated ids and for Rows.Find in the path walk.
        dtProjects.PrimaryKey = keys;

        if (iCountP > 0)
        {
            Debug.WriteLine(String.Format("Found {0} projects", iCountP));
            Console.WriteLine(String.Format("Found {0} projects", iCountP));

            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] classIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentClassIds, iCountP, out classIds);
            int[] instanceIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentInstanceIds, iCountP, out instanceIds);
            int[] envIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pEnvironmentIds, iCountP, out envIds);
            int[] workflowIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out workflowIds);
            int[] parentIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pParentIds, iCountP, out parentIds);
            int[] storageIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out storageIds);
            int[] isParent = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pIsParent, iCountP, out isParent);

            // Fills rows from the eleven parallel arrays. Rows that fail Add are dropped before
            // paths are built.
            for (int i = 0; i < iCountP; i++)
            {
                DataRow drCurrent = dtProjects.NewRow();
                drCurrent["ProjectID"] = iProjects[i];
                drCurrent["ClassID"] = classIds[i];
                drCurrent["InstanceID"] = instanceIds[i];
                drCurrent["EnvironmentID"] = envIds[i];
                drCurrent["WorkflowID"] = workflowIds[i];
                drCurrent["ParentID"] = parentIds[i];
                drCurrent["StorageID"] = storageIds[i];
                drCurrent["IsParent"] = isParent[i];
                drCurrent["ProjectName"] = arProjectNames[i];
                drCurrent["ProjectDescription"] = arProjectDescriptions[i];
                drCurrent["ProjectCode"] = arProjectCodes[i];

                try
                {
                    dtProjects.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            if (bGetPath)
            {
                Debug.WriteLine("Filling paths...");
                Console.WriteLine("Filling paths...");

                foreach (DataRow currentRow in dtProjects.Rows)
                {
                    StringBuilder sPWPath = new StringBuilder();
                    sPWPath.Append(currentRow["ProjectName"].ToString());

                    if (((int)currentRow["ParentID"]) > 0)
                    {
                        // Same parent walk as in the other project tables. Worked example: a row
                        // with parent 20 whose parent has parent 0 gets the path
                        // "ParentName\RowName".
                        DataRow parentRow = dtProjects.Rows.Find(currentRow["ParentID"]);
                        if (parentRow != null)
                        {
                            sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            while ((int)parentRow["ParentID"] > 0)
                            {
                                parentRow = dtProjects.Rows.Find(parentRow["ParentID"]);
                                if (parentRow == null)
                                {
                                    break;
                                }
                                sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            }
                        }
                    }

                    currentRow["PWPath"] = sPWPath.ToString();
                }
            }
        }

        return dtProjects;
    }

    /// <summary>
    /// Lists the projects the empty-folder tree search returns under iParentProjectId. The table
    /// shape, key and optional table-local paths are the same as in the other project listings.
    /// </summary>
    public static DataTable GetAllEmptyProjectsInBranch(int iParentProjectId, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pComponentClassIds = IntPtr.Zero;
        IntPtr pComponentInstanceIds = IntPtr.Zero;
        IntPtr pEnvironmentIds = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pParentIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        IntPtr pIsParent = IntPtr.Zero;

        int iCountP = 0;
        string[] arProjectNames = null;
        string[] arProjectDescriptions = null;
        string[] arProjectCodes = null;

        // Uses the empty-folder export. Which folders it counts as empty is decided by the native
        // side.
        if (Is64Bit())
            SearchForProjectsByTreeForEmptyFoldersX64(iParentProjectId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);
        else
            SearchForProjectsByTreeForEmptyFolders(iParentProjectId, out pProjects, out pComponentClassIds, out pComponentInstanceIds, out pEnvironmentIds, out pWorkflowIds, out pParentIds, out pStorageIds, out pIsParent, out arProjectNames, out arProjectDescriptions, out arProjectCodes, out iCountP);


        DataTable dtProjects = new DataTable("Projects");
        dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
        dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
        dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtProjects.Columns["ProjectId"];
        dtProjects.PrimaryKey = keys;

        // Rows, buffers and paths are processed only for a positive count. Otherwise the keyed but
        // empty table is returned.
        if (iCountP > 0)
        {
            Debug.WriteLine(String.Format("Found {0} projects", iCountP));
            Console.WriteLine(String.Format("Found {0} projects", iCountP));

            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] classIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentClassIds, iCountP, out classIds);
            int[] instanceIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pComponentInstanceIds, iCountP, out instanceIds);
            int[] envIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pEnvironmentIds, iCountP, out envIds);
            int[] workflowIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out workflowIds);
            int[] parentIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pParentIds, iCountP, out parentIds);
            int[] storageIds = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out storageIds);
            int[] isParent = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pIsParent, iCountP, out isParent);

            // Each index becomes one row. Duplicate ProjectID values are logged and skipped by the
            // catch below.
            for (int i = 0; i < iCountP; i++)
            {
                DataRow drCurrent = dtProjects.NewRow();
                drCurrent["ProjectID"] = iProjects[i];
                drCurrent["ClassID"] = classIds[i];
                drCurrent["InstanceID"] = instanceIds[i];
                drCurrent["EnvironmentID"] = envIds[i];
                drCurrent["WorkflowID"] = workflowIds[i];
                drCurrent["ParentID"] = parentIds[i];
                drCurrent["StorageID"] = storageIds[i];
                drCurrent["IsParent"] = isParent[i];
                drCurrent["ProjectName"] = arProjectNames[i];
                drCurrent["ProjectDescription"] = arProjectDescriptions[i];
                drCurrent["ProjectCode"] = arProjectCodes[i];

                try
                {
                    dtProjects.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            if (bGetPath)
            {
                Debug.WriteLine("Filling paths...");
                Console.WriteLine("Filling paths...");

                // Walks each row's parent chain inside this table. An ancestor that is not itself
                // in the results ends the path early.
                foreach (DataRow currentRow in dtProjects.Rows)
                {
                    StringBuilder sPWPath = new StringBuilder();
                    sPWPath.Append(currentRow["ProjectName"].ToString());

                    if (((int)currentRow["ParentID"]) > 0)
                    {
                        DataRow parentRow = dtProjects.Rows.Find(currentRow["ParentID"]);
                        if (parentRow != null)
                        {
                            sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            while ((int)parentRow["ParentID"] > 0)
                            {
                                parentRow = dtProjects.Rows.Find(parentRow["ParentID"]);
                                if (parentRow == null)
                                {
                                    break;
                                }
                                sPWPath.Insert(0, parentRow["ProjectName"].ToString() + "\\");
                            }
                        }
                    }

                    currentRow["PWPath"] = sPWPath.ToString();
                }
            }
        }

        return dtProjects;
    }

    /// <summary>
    /// Document search that also filters by state ids and update-date bounds, returning one row per
    /// match keyed by document GUID. Version sequence numbers are included, and an optional project
    /// path is added per row through PWWrapper.
    /// </summary>
    public static DataTable SearchForDocumentsWithStatesAndDates(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, List<int> listStates, String sUpdatedAfter, String sUpdatedBefore, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        IntPtr pVersionSeqNumbers = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;

        // The arrays get at least one slot, so an empty slAttributes still sends a one-element
        // array holding null. The separate count argument stays 0 in that case.
        string[] arAttributeNames = new string[Math.Max(slAttributes.Count, 1)];
        string[] arAttributeValues = new string[Math.Max(slAttributes.Count, 1)];

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        // Get comma-separated list of states
        string sStateList = String.Empty;
        // Joins the state ids with commas and no spaces: [3, 7, 12] becomes "3,7,12" and a single
        // state 5 becomes "5". An empty listStates yields an empty string.
        StringBuilder sbStates = new StringBuilder();
        foreach (int iState in listStates)
        {
            if (sbStates.Length > 0) sbStates.Append(",");
            sbStates.Append(iState);
        }
        sStateList = sbStates.ToString();

        try
        {
            // The native result is used directly as the match count, and every output array is
            // read up to that count.
            if (Is64Bit())
                iCountP = SearchForDocumentsWithStatesAndDatesX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, sStateList, sUpdatedAfter, sUpdatedBefore,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions);
            else
                iCountP = SearchForDocumentsWithStatesAndDates(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, sStateList, sUpdatedAfter, sUpdatedBefore,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        // The column set here includes DocumentVersionSequence. The return-columns variants omit
        // that column.
        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        // DocumentGUID is the key, so a second match with an already-seen GUID is rejected by
        // Rows.Add and logged to Debug.
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        dtDocuments.PrimaryKey = keys;

        SortedList<int, string> slProjPaths = new SortedList<int, string>();
        if (iCountP > 0)
        {
            // Three buffers are copied and freed: project ids, document ids and version sequence
            // numbers. The six string arrays need no freeing on this side.
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);
            int[] iDocVerSeq = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pVersionSeqNumbers, iCountP, out iDocVerSeq);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                // DocumentId comes from the document-id buffer and DocumentVersionSequence from
                // the version-sequence buffer, matching the order of the native out parameters.
                drCurrent["DocumentId"] = iDocId[i1];
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];
                drCurrent["DocumentVersionSequence"] = iDocVerSeq[i1];

                // When bGetPath is false, ProjectPath stays DBNull. When it is true, each row gets
                // the result of PWWrapper.GetProjectNamePath for its project.
                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    // slProjPaths is read but nothing is stored into it here, so
                    // GetProjectNamePath runs for each row.
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Writes the final column names, separated by semicolons, to the Debug output only.
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        // Forces a blocking full garbage collection on every call, including calls with no
        // matches, before the table is returned.
        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// State/date document search that also returns caller-chosen attribute columns. Each name in
    /// listColumns becomes a string column, filled from one delimited value string per match. The
    /// native call returns no version sequence, so this table has no DocumentVersionSequence
    /// column.
    /// </summary>
    public static DataTable SearchForDocumentsWithStatesAndDatesAndReturnColumns(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, List<int> listStates, String sUpdatedAfter, String sUpdatedBefore, bool bGetPath, List<string> listColumns)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;
        string[] arAdditionalValues = null;
        string[] arAttributeNames = new string[Math.Max(slAttributes.Count, 1)];
        string[] arAttributeValues = new string[Math.Max(slAttributes.Count, 1)];
        // The order of arColumns is the order the native side must use when joining values. The
        // split below maps values back to columns by position.
        string[] arColumns = listColumns.ToArray();

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        // Get comma-separated list of states
        string sStateList = String.Empty;
        StringBuilder sbStates = new StringBuilder();
        foreach (int iState in listStates)
        {
            if (sbStates.Length > 0) sbStates.Append(",");
            sbStates.Append(iState);
        }
        sStateList = sbStates.ToString();

        // Values for the extra columns are joined with "^" by the native side. A value that itself
        // contains "^" splits into too many parts and causes that row's extra values to be
        // skipped.
        string sReturnColumnDelimiter = "^";
        try
        {
            if (Is64Bit())
                iCountP = SearchForDocumentsWithStatesAndDatesAndReturnColumnsX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, sStateList, sUpdatedAfter, sUpdatedBefore,
                 arColumns, arColumns.Length, sReturnColumnDelimiter, out pProjects, out pDocumentIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arAdditionalValues);
            else
                iCountP = SearchForDocumentsWithStatesAndDatesAndReturnColumns(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, sStateList, sUpdatedAfter, sUpdatedBefore,
                 arColumns, arColumns.Length, sReturnColumnDelimiter, out pProjects, out pDocumentIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arAdditionalValues);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));

        // Extra columns are added only if no column of that name exists. Name lookup is
        // case-insensitive, so "documentname" reuses the existing DocumentName column.
        foreach (string column in listColumns)
        {
            if (!dtDocuments.Columns.Contains(column))
                dtDocuments.Columns.Add(column, Type.GetType("System.String"));
        }

        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        // The key is set after the extra columns are added, and it is on DocumentGUID only.
        dtDocuments.PrimaryKey = keys;

        SortedList<int, string> slProjPaths = new SortedList<int, string>();
        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["DocumentId"] = iDocId[i1];
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                // If fewer value strings came back than matches, no row receives extra values. The
                // check covers the whole array, not just this row's index.
                if (iCountP <= arAdditionalValues.Length)
                {
                    // A null or empty value string leaves every extra column of this row as
                    // DBNull.
                    if (!String.IsNullOrEmpty(arAdditionalValues[i1]))
                    {
                        // Example with columns [Area, Code]: "North ^ A1" splits into ["North ", "
                        // A1"], and both values are trimmed before assignment. "N^A1^X" has three
                        // parts against two columns, so the row keeps no extra values and a Debug
                        // line is written.
                        string[] values = arAdditionalValues[i1].Split(sReturnColumnDelimiter.ToCharArray());
                        if (values.Length == arColumns.Length)
                        {
                            for (int j = 0; j < arColumns.Length; j++)
                            {
                                if (dtDocuments.Columns.Contains(arColumns[j]))
                                {
                                    // If a requested column has the same name as a fixed column,
                                    // this assignment overwrites the value set above. For example,
                                    // a requested "DocumentName" replaces the native document name
                                    // with the attribute value.
                                    drCurrent[arColumns[j]] = values[j].Trim();
                                }
                            }
                        }
                        else
                        {
                            Debug.WriteLine(String.Format("Additional values length was {0} while list of columns contained {1} values.", values.Length, arColumns.Length));
                        }
                    }
                }

                // A GUID that repeats an earlier row makes Add throw. That row, including its
                // extra values, is logged and dropped.
                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Same flow as SearchForDocumentsWithStatesAndDatesAndReturnColumns, but bound to the export
    /// whose date bounds are named document update dates. Table shape, delimiter handling and
    /// column mapping are identical.
    /// </summary>
    public static DataTable SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, List<int> listStates, String sDocUpdatedAfter, String sDocUpdatedBefore, bool bGetPath, List<string> listColumns)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;
        string[] arAdditionalValues = null;
        string[] arAttributeNames = new string[Math.Max(slAttributes.Count, 1)];
        string[] arAttributeValues = new string[Math.Max(slAttributes.Count, 1)];
        string[] arColumns = listColumns.ToArray();

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        // Get comma-separated list of states
        string sStateList = String.Empty;
        StringBuilder sbStates = new StringBuilder();
        foreach (int iState in listStates)
        {
            if (sbStates.Length > 0) sbStates.Append(",");
            sbStates.Append(iState);
        }
        // Comma-joined state ids, for example [2, 4] gives "2,4", passed as the sStates argument.
        sStateList = sbStates.ToString();

        // Same "^" delimiter as the other return-columns search. It is sent to the native side and
        // used again for the split below.
        string sReturnColumnDelimiter = "^";
        try
        {
            if (Is64Bit())
                iCountP = SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumnsX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, sStateList, sDocUpdatedAfter, sDocUpdatedBefore,
                 arColumns, arColumns.Length, sReturnColumnDelimiter, out pProjects, out pDocumentIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arAdditionalValues);
            else
                iCountP = SearchForDocumentsWithStatesAndUpdateDatesAndReturnColumns(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, sStateList, sDocUpdatedAfter, sDocUpdatedBefore,
                 arColumns, arColumns.Length, sReturnColumnDelimiter, out pProjects, out pDocumentIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arAdditionalValues);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));

        foreach (string column in listColumns)
        {
            if (!dtDocuments.Columns.Contains(column))
                dtDocuments.Columns.Add(column, Type.GetType("System.String"));
        }

        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        dtDocuments.PrimaryKey = keys;

        SortedList<int, string> slProjPaths = new SortedList<int, string>();
        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["DocumentId"] = iDocId[i1];
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                // Extra values are applied only when the value array covers every match. Otherwise
                // all rows keep DBNull in the extra columns.
                if (iCountP <= arAdditionalValues.Length)
                {
                    if (!String.IsNullOrEmpty(arAdditionalValues[i1]))
                    {
                        // Each value string must split into exactly arColumns.Length parts. For
                        // example, "a^b" with three requested columns is skipped with a Debug
                        // message.
                        string[] values = arAdditionalValues[i1].Split(sReturnColumnDelimiter.ToCharArray());
                        if (values.Length == arColumns.Length)
                        {
                            for (int j = 0; j < arColumns.Length; j++)
                            {
                                if (dtDocuments.Columns.Contains(arColumns[j]))
                                {
                                    // Trim removes leading and trailing whitespace, so " 42 " is
                                    // stored as "42".
                                    drCurrent[arColumns[j]] = values[j].Trim();
                                }
                            }
                        }
                        else
                        {
                            Debug.WriteLine(String.Format("Additional values length was {0} while list of columns contained {1} values.", values.Length, arColumns.Length));
                        }
                    }
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }
    /// <summary>
    /// Basic document search by folder, text, name, file name, description and attribute criteria.
    /// It returns one GUID-keyed row per match with version sequence numbers, and the optional
    /// project path comes from PWWrapper.GetProjectNamePath2.
    /// </summary>
    public static DataTable SearchForDocuments(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        IntPtr pVersionSeqNumbers = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;

        // Sized exactly to slAttributes.Count. With no attributes, zero-length arrays are passed,
        // unlike the Math.Max sizing used by the state/date searches.
        string[] arAttributeNames = new string[slAttributes.Count];
        string[] arAttributeValues = new string[slAttributes.Count];

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        try
        {
            if (Is64Bit())
                iCountP = SearchForDocumentsX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions);
            else
                iCountP = SearchForDocuments(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            // Logs the inner exception when there is one, so a wrapped marshalling or native
            // failure keeps its detail in the log before the rethrow.
            if (ex.InnerException != null)
                ELLERAUtilities.WriteLog("Inner exception: {0}", ex.InnerException);
            throw;
        }

        // The match count goes to ELLERAUtilities.WriteLog, not just to Debug output.
        ELLERAUtilities.WriteLog("Returned {0} matches", iCountP);

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        dtDocuments.PrimaryKey = keys;
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            // The array named iDocVerSeq receives the pDocumentIds buffer and feeds the DocumentID
            // column. iDocId receives pVersionSeqNumbers and feeds DocumentVersionSequence. The
            // names are swapped, but each value still reaches the column matching its buffer.
            int[] iDocVerSeq = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocVerSeq);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pVersionSeqNumbers, iCountP, out iDocId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentID"] = iDocVerSeq[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];
                drCurrent["DocumentVersionSequence"] = iDocId[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    // Uses GetProjectNamePath2, unlike the state/date searches, which use
                    // GetProjectNamePath. ProjectPath stays DBNull when bGetPath is false.
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    // A row that repeats an existing DocumentGUID is logged to Debug and left out
                    // of the table.
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Document search returning file names, mime types, original numbers and storage ids. GUID,
    /// name, description, update date and version columns exist in the table but stay DBNull,
    /// because this export returns none of them.
    /// </summary>
    public static DataTable SearchForDocumentsReturnFileNamesAndOriginalNos(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        IntPtr pVersionSeqNumbers = IntPtr.Zero;
        IntPtr pOriginalNumbers = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentFileNames = null;
        string[] arMimeTypes = null;

        // Arrays sized exactly to the attribute count, with zero-length arrays when slAttributes
        // is empty.
        string[] arAttributeNames = new string[slAttributes.Count];
        string[] arAttributeValues = new string[slAttributes.Count];

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        try
        {
            if (Is64Bit())
                iCountP = SearchForDocumentsReturnFileNamesOriginalNosX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pOriginalNumbers, out pStorageIds, out arDocumentFileNames, out arMimeTypes);
            else
                iCountP = SearchForDocumentsReturnFileNamesOriginalNos(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pOriginalNumbers, out pStorageIds, out arDocumentFileNames, out arMimeTypes);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            if (ex.InnerException != null)
                ELLERAUtilities.WriteLog("Inner exception: {0}", ex.InnerException);
            throw;
        }

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentOriginalNumber", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentStorageId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentMimeType", Type.GetType("System.String"));

        // The key is the pair (ProjectId, DocumentId) instead of the GUID, since no GUIDs are
        // returned here. A second match with the same project and document id pair is rejected by
        // Rows.Add.
        DataColumn[] keys = new DataColumn[2];
        keys[0] = dtDocuments.Columns["ProjectId"];
        keys[1] = dtDocuments.Columns["DocumentId"];
        dtDocuments.PrimaryKey = keys;
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            // Five native buffers are copied and freed in turn: projects, document ids, version
            // sequences, original numbers and storage ids.
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);
            int[] iDocVerSeq = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pVersionSeqNumbers, iCountP, out iDocVerSeq);
            int[] iOriginalNo = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pOriginalNumbers, iCountP, out iOriginalNo);
            int[] iStorageId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out iStorageId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentID"] = iDocId[i1];
                // Only the columns this export supplies are filled. A consumer reading
                // DocumentName or DocumentGUID from this table gets DBNull.
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentVersionSequence"] = iDocVerSeq[i1];
                drCurrent["DocumentOriginalNumber"] = iOriginalNo[i1];
                drCurrent["DocumentStorageId"] = iStorageId[i1];
                drCurrent["DocumentMimeType"] = arMimeTypes[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Lean document search that fills only ProjectID, DocumentID and, when requested, ProjectPath.
    /// The remaining declared columns, including workflow, state and file size, are left DBNull in
    /// every row.
    /// </summary>
    public static DataTable SearchForDocumentsMinMemory(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        int iCountP = 0;

        string[] arAttributeNames = new string[slAttributes.Count];
        string[] arAttributeValues = new string[slAttributes.Count];

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        try
        {
            // Only two native buffers come back, so no string arrays are marshalled for the
            // matches.
            if (Is64Bit())
                iCountP = SearchForDocumentsMinMemoryX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds);
            else
                iCountP = SearchForDocumentsMinMemory(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            if (ex.InnerException != null)
                ELLERAUtilities.WriteLog("Inner exception: {0}", ex.InnerException);
            throw;
        }

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentWorkflowId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentStateId", Type.GetType("System.Int32"));
        // DocumentFileSize is typed UInt64 to match the other workflow/size tables, but nothing
        // writes to it in this method.
        dtDocuments.Columns.Add("DocumentFileSize", typeof(UInt64));

        // No primary key is set on this table, so every returned match is kept, even when ids
        // repeat.
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentID"] = iDocId[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    // Without a key, Add can fail only for reasons other than duplicates. Any
                    // failure is still logged to Debug and the row skipped.
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Show columns for verification
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Resolves a saved search by name and runs it through SearchForDocumentsByQueryId. The name
    /// lookup goes through the same 32/64-bit switch as the searches.
    /// </summary>
    public static DataTable SearchForDocumentsByQueryName(string sQueryName, bool bGetPath)
    {
        int iQueryId = Is64Bit() ? GetSavedSearchIdX64(sQueryName) : GetSavedSearchId(sQueryName);
        // Only ids above zero are run. Zero or a negative id means the name was not resolved.
        if (iQueryId > 0)
        {
            return SearchForDocumentsByQueryId(iQueryId, bGetPath);
        }
        else
        {
            Debug.WriteLine(String.Format("Saved Search '{0}' not found", sQueryName));
            // The not-found result is a DataTable with no columns at all, unlike the empty but
            // fully shaped table an id search returns with zero matches.
            return new DataTable();
        }
    }

    /// <summary>
    /// Runs a saved search by id and returns GUID-keyed rows with names, file names, descriptions,
    /// update dates and versions. There is no version sequence column, and the optional path comes
    /// from GetProjectNamePath2.
    /// </summary>
    public static DataTable SearchForDocumentsByQueryId(int iQueryId, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;

        Debug.WriteLine("Starting query...");

        try
        {
            // The match count is the native return value, and all six string arrays are read up to
            // it.
            if (Is64Bit())
                iCountP = SearchForDocumentsByQueryIdX64(iQueryId, out pProjects, out pDocumentIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions);
            else
                iCountP = SearchForDocumentsByQueryId(iQueryId, out pProjects, out pDocumentIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        // DocumentGUID key: a saved search returning the same GUID twice yields a single row.
        dtDocuments.PrimaryKey = keys;
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                // DocumentID comes from the document-id buffer directly here; no version sequence
                // buffer exists for this query.
                drCurrent["DocumentID"] = iDocId[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Show columns for verification
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Name-based entry to the lean saved-search run. The same greater-than-zero id rule and
    /// column-less not-found table apply as in SearchForDocumentsByQueryName.
    /// </summary>
    public static DataTable SearchForDocumentsByQueryNameMinMemory(string sQueryName, bool bGetPath)
    {
        int iQueryId = Is64Bit() ? GetSavedSearchIdX64(sQueryName) : GetSavedSearchId(sQueryName);
        if (iQueryId > 0)
        {
            return SearchForDocumentsByQueryIdMinMemory(iQueryId, bGetPath);
        }
        else
        {
            Debug.WriteLine(String.Format("Saved Search '{0}' not found", sQueryName));
            return new DataTable();
        }
    }

    /// <summary>
    /// Lean saved-search run that fills only ProjectID, DocumentID and the optional ProjectPath.
    /// The other columns stay DBNull.
    /// </summary>
    public static DataTable SearchForDocumentsByQueryIdMinMemory(int iQueryId, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        int iCountP = 0;

        Debug.WriteLine("Starting query...");

        try
        {
            if (Is64Bit())
                iCountP = SearchForDocumentsByQueryIdMinMemoryX64(iQueryId, out pProjects, out pDocumentIds);
            else
                iCountP = SearchForDocumentsByQueryIdMinMemory(iQueryId, out pProjects, out pDocumentIds);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        // No primary key, so repeated document ids from the saved search all produce rows.
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                // Only the two id columns are set from native data; all other columns keep DBNull.
                drCurrent["DocumentID"] = iDocId[i1];

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Show columns for verification
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));

        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Name-based entry to the saved-search run that also returns workflow, state, file size,
    /// storage and mime type data. An unresolved name yields a column-less DataTable.
    /// </summary>
    public static DataTable SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(string sQueryName, bool bGetPath)
    {
        int iQueryId = Is64Bit() ? GetSavedSearchIdX64(sQueryName) : GetSavedSearchId(sQueryName);
        if (iQueryId > 0)
        {
            return SearchForDocumentsByQueryIdReturningWorkflowsStatesFileSizes(iQueryId, bGetPath);
        }
        else
        {
            Debug.WriteLine(String.Format("Saved Search '{0}' not found", sQueryName));
            return new DataTable();
        }
    }

    /// <summary>
    /// Criteria-based document search returning version sequence, workflow, state and storage ids,
    /// file sizes and mime types, keyed by DocumentGUID. File sizes arrive as strings and are
    /// parsed into the UInt64 DocumentFileSize column.
    /// </summary>
    public static DataTable SearchForDocumentsReturningWorkflowsStatesFileSizes(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        IntPtr pVersionSeqNumbers = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pStateIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        int iCountP = 0;

        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;
        string[] arFileSizes = null;
        string[] arMimeTypes = null;

        // Sized exactly to the attribute count, so an empty filter passes zero-length arrays.
        string[] arAttributeNames = new string[slAttributes.Count];
        string[] arAttributeValues = new string[slAttributes.Count];

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        try
        {
            if (Is64Bit())
                iCountP = SearchForDocumentsReturningWorkflowStateSizesAsStringsX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pWorkflowIds, out pStateIds, out pStorageIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arFileSizes, out arMimeTypes);
            else
                iCountP = SearchForDocumentsReturningWorkflowStateSizesAsStrings(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count,
                    out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pWorkflowIds, out pStateIds, out pStorageIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arFileSizes, out arMimeTypes);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentWorkflowId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentStateId", Type.GetType("System.Int32"));
        // UInt64 holds file sizes above the Int32 limit, for example 5368709120 for a 5 GiB file.
        dtDocuments.Columns.Add("DocumentFileSize", typeof(UInt64));
        dtDocuments.Columns.Add("DocumentStorageId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentMimeType", Type.GetType("System.String"));

        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        dtDocuments.PrimaryKey = keys;
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            // As in SearchForDocuments, the pDocumentIds buffer lands in iDocVerSeq and feeds
            // DocumentID, while pVersionSeqNumbers lands in iDocId and feeds
            // DocumentVersionSequence.
            int[] iDocVerSeq = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocVerSeq);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pVersionSeqNumbers, iCountP, out iDocId);
            int[] iWorkflowId = new int[iCountP];
            // The workflow, state and storage buffers are each copied and freed once, and they are
            // read by the same match index as the other arrays.
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out iWorkflowId);
            int[] iStateId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStateIds, iCountP, out iStateId);
            int[] iStorageId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out iStorageId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentID"] = iDocVerSeq[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];
                drCurrent["DocumentVersionSequence"] = iDocId[i1];
                drCurrent["DocumentWorkflowId"] = iWorkflowId[i1];
                drCurrent["DocumentStateId"] = iStateId[i1];
                drCurrent["DocumentStorageId"] = iStorageId[i1];
                drCurrent["DocumentMimeType"] = arMimeTypes[i1];

                UInt64 iFileSize = 0;
                // TryParse sets iFileSize to 0 on failure, so a null, empty or non-numeric size
                // string stores 0. For example, "1048576" stores 1048576 and "" stores 0.
                UInt64.TryParse(arFileSizes[i1], out iFileSize);
                drCurrent["DocumentFileSize"] = iFileSize;

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        // Path lookup uses GetProjectNamePath2 for each row when bGetPath is set.
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Show columns for verification
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));
        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Saved-search run with the same output table as the criteria-based workflow/state/size
    /// search. Unlike that method, the arrays here are named to match their buffers: iDocId comes
    /// from pDocumentIds and iDocVerSeq from pVersionSeqNumbers.
    /// </summary>
    public static DataTable SearchForDocumentsByQueryIdReturningWorkflowsStatesFileSizes(int iQueryId, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        IntPtr pVersionSeqNumbers = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pStateIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        int iCountP = 0;
        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;
        string[] arFileSizes = null;
        string[] arMimeTypes = null;

        Debug.WriteLine("Starting query...");

        try
        {
            // The 64-bit import used here shares its export name with the 32-bit one, so both
            // return storage ids and mime types in the same out positions.
            if (Is64Bit())
                iCountP = SearchForDocumentsByQueryIdReturningWorkflowStateSizesAsStringsX64(iQueryId, out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pWorkflowIds, out pStateIds, out pStorageIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arFileSizes, out arMimeTypes);
            else
                iCountP = SearchForDocumentsByQueryIdReturningWorkflowStateSizesAsStrings(iQueryId, out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pWorkflowIds, out pStateIds, out pStorageIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arFileSizes, out arMimeTypes);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentWorkflowId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentStateId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentFileSize", typeof(UInt64));
        dtDocuments.Columns.Add("DocumentStorageId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentMimeType", Type.GetType("System.String"));

        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        dtDocuments.PrimaryKey = keys;
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            int[] iDocId = new int[iCountP];
            // Document ids and version sequences map straight to DocumentID and
            // DocumentVersionSequence.
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocId);
            int[] iDocVerSeq = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pVersionSeqNumbers, iCountP, out iDocVerSeq);
            int[] iWorkflowId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out iWorkflowId);
            int[] iStateId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStateIds, iCountP, out iStateId);
            int[] iStorageId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out iStorageId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentID"] = iDocId[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];
                drCurrent["DocumentVersionSequence"] = iDocVerSeq[i1];
                drCurrent["DocumentWorkflowId"] = iWorkflowId[i1];
                drCurrent["DocumentStateId"] = iStateId[i1];
                drCurrent["DocumentStorageId"] = iStorageId[i1];
                drCurrent["DocumentMimeType"] = arMimeTypes[i1];

                UInt64 iFileSize = 0;
                // Unparsable or missing sizes become 0 rather than failing the row.
                UInt64.TryParse(arFileSizes[i1], out iFileSize);
                drCurrent["DocumentFileSize"] = iFileSize;

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    // A repeated GUID throws on Add. The exception is written to Debug, and the
                    // earlier row with that GUID stays.
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Show columns for verification
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));
        }

        GC.Collect();
        return dtDocuments;
    }

    /// <summary>
    /// Document search that adds a latitude/longitude bounding box and a second-pass flag to the
    /// usual criteria. Its output table matches
    /// SearchForDocumentsReturningWorkflowsStatesFileSizes, including the GUID key and the UInt64
    /// file size parse.
    /// </summary>
    public static DataTable SearchForDocsWithSpatial(int iProjectId, bool bSearchSubFolders, String sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, String sDocumentName, String sFileName, String sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes, Double dLatitudeMin, Double dLongitudeMin, Double dLatitudeMax, Double dLongitudeMax, bool bSpatialSecondPass, bool bGetPath)
    {
        IntPtr pProjects = IntPtr.Zero;
        IntPtr pDocumentIds = IntPtr.Zero;
        IntPtr pVersionSeqNumbers = IntPtr.Zero;
        IntPtr pWorkflowIds = IntPtr.Zero;
        IntPtr pStateIds = IntPtr.Zero;
        IntPtr pStorageIds = IntPtr.Zero;
        int iCountP = 0;

        string[] arDocumentGuidStrings = null;
        string[] arDocumentNames = null;
        string[] arDocumentFileNames = null;
        string[] arDocumentDescriptions = null;
        string[] arDocumentUpdateDates = null;
        string[] arVersions = null;
        string[] arFileSizes = null;
        string[] arMimeTypes = null;

        // Attribute arrays sized exactly to the filter count; empty filters pass zero-length
        // arrays.
        string[] arAttributeNames = new string[slAttributes.Count];
        string[] arAttributeValues = new string[slAttributes.Count];

        int i = 0;
        foreach (KeyValuePair<string, string> currentPair in slAttributes)
        {
            arAttributeNames[i] = currentPair.Key;
            arAttributeValues[i] = currentPair.Value;
            i++;
        }

        Debug.WriteLine("Starting query...");

        try
        {
            // The bounding box is passed as min latitude, min longitude, max latitude, max
            // longitude, in that order. Swapping them changes the query sent to the native side.
            if (Is64Bit())
                iCountP = SearchForDocsWithSpatialX64(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, dLatitudeMin, dLongitudeMin, dLatitudeMax, dLongitudeMax, bSpatialSecondPass, out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pWorkflowIds, out pStateIds, out pStorageIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arFileSizes, out arMimeTypes);
            else
                iCountP = SearchForDocsWithSpatial(iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords, bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId, arAttributeNames, arAttributeValues, slAttributes.Count, dLatitudeMin, dLongitudeMin, dLatitudeMax, dLongitudeMax, bSpatialSecondPass, out pProjects, out pDocumentIds, out pVersionSeqNumbers, out pWorkflowIds, out pStateIds, out pStorageIds, out arDocumentGuidStrings, out arDocumentNames, out arDocumentFileNames, out arDocumentDescriptions, out arDocumentUpdateDates, out arVersions, out arFileSizes, out arMimeTypes);
        }
        catch (Exception ex)
        {
            ELLERAUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            throw;
        }

        Debug.WriteLine(String.Format("Returned {0} matches", iCountP));

        DataTable dtDocuments = new DataTable("Documents");
        dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
        dtDocuments.Columns.Add("DocumentWorkflowId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentStateId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentFileSize", typeof(UInt64));
        dtDocuments.Columns.Add("DocumentStorageId", Type.GetType("System.Int32"));
        dtDocuments.Columns.Add("DocumentMimeType", Type.GetType("System.String"));

        DataColumn[] keys = new DataColumn[1];
        keys[0] = dtDocuments.Columns["DocumentGUID"];
        dtDocuments.PrimaryKey = keys;
        SortedList<int, string> slProjPaths = new SortedList<int, string>();

        if (iCountP > 0)
        {
            int[] iProjects = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pProjects, iCountP, out iProjects);
            // As in the other criteria searches, the pDocumentIds buffer feeds DocumentID through
            // iDocVerSeq, and pVersionSeqNumbers feeds DocumentVersionSequence through iDocId.
            int[] iDocVerSeq = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pDocumentIds, iCountP, out iDocVerSeq);
            int[] iDocId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pVersionSeqNumbers, iCountP, out iDocId);
            int[] iWorkflowId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pWorkflowIds, iCountP, out iWorkflowId);
            int[] iStateId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStateIds, iCountP, out iStateId);
            int[] iStorageId = new int[iCountP];
            MarshalUnmananagedIntArrayToManagedIntArray(pStorageIds, iCountP, out iStorageId);

            for (int i1 = 0; i1 < iCountP; i1++)
            {
                DataRow drCurrent = dtDocuments.NewRow();
                drCurrent["ProjectID"] = iProjects[i1];
                drCurrent["DocumentID"] = iDocVerSeq[i1];
                drCurrent["DocumentGUID"] = arDocumentGuidStrings[i1];
                drCurrent["DocumentName"] = arDocumentNames[i1];
                drCurrent["DocumentFileName"] = arDocumentFileNames[i1];
                drCurrent["DocumentDescription"] = arDocumentDescriptions[i1];
                drCurrent["DocumentUpdateDate"] = arDocumentUpdateDates[i1];
                drCurrent["DocumentVersion"] = arVersions[i1];
                drCurrent["DocumentVersionSequence"] = iDocId[i1];
                drCurrent["DocumentWorkflowId"] = iWorkflowId[i1];
                drCurrent["DocumentStateId"] = iStateId[i1];
                drCurrent["DocumentStorageId"] = iStorageId[i1];
                drCurrent["DocumentMimeType"] = arMimeTypes[i1];

                UInt64 iFileSize = 0;
                // Size strings are parsed as unsigned integers, so "-1" or "12.5" fails and stores
                // 0.
                UInt64.TryParse(arFileSizes[i1], out iFileSize);
                drCurrent["DocumentFileSize"] = iFileSize;

                if (bGetPath)
                {
                    string sProjPath = string.Empty;
                    if (!slProjPaths.TryGetValue(iProjects[i1], out sProjPath))
                    {
                        // ProjectPath for each row comes from GetProjectNamePath2 when bGetPath is
                        // set.
                        sProjPath = PWWrapper.GetProjectNamePath2(iProjects[i1]);
                    }
                    drCurrent["ProjectPath"] = sProjPath;
                }

                try
                {
                    dtDocuments.Rows.Add(drCurrent);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

            // Show columns for verification
            StringBuilder sbColumns = new StringBuilder();
            foreach (DataColumn dc in dtDocuments.Columns)
            {
                sbColumns.Append(dc.ColumnName + ";");
            }
            Debug.WriteLine(String.Format("Columns: {0}", sbColumns.ToString()));
        }

        // A full blocking collection runs before the table is returned, on every call.
        GC.Collect();
        return dtDocuments;
    }
}
