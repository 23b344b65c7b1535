/*
 * Stand-in for ProjectWise's dmscli.dll (the data API), built as libdmscli.so.
 * A plain replacement written from the project's calls: it holds the session's state
 * and answers the aaApi_* functions that PWWrapper and SavedSearches import, on one
 * SQLite datasource file (schema.sql). The login takes that file's path as the
 * datasource name and starts a new session: hooks registered before it are dropped.
 * Not rebuilt: the ProjectWise server, passwords (any password is taken), access
 * rights, file storage, and the real error ids (the stand-in's own are in pwstub.h).
 * The pwstub_* functions carry out the user actions that Explorer would: filling in or
 * editing a document's attributes, creating, copying and checking in documents; each
 * calls the hooks registered for it, pre and post, with the blocks ProjectWise passes.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "pwstub.h"

PWSTUB_HOOK g_hooks[PWSTUB_MAX_HOOKS];
int g_iHookCount;

static sqlite3 *g_db;
static int g_iUserId;
static int g_iLastError;
static WCHAR *g_sSetting;
static WCHAR *g_sDocFileName;
static WCHAR *g_sTableName;
static int g_iSqlRows, g_iSqlColumns;
static WCHAR **g_sqlNames, **g_sqlValues;
static int *g_sqlTypes;

typedef struct
{
    int lProjectId;
    int lDocumentId;
} AaDocItem;

typedef struct
{
    int lLinkageType;
    AaDocItem docItem;
} AAEALINKAGE;

typedef struct
{
    unsigned uiMask;
    int lTableId;
    AAEALINKAGE *lpLinkage;
    int lAttributeRecordId;
} AALINKDATA_HOOK_PARAM;

typedef struct
{
    unsigned ulMask;
    int lProjectId, lDocumentId, lFileType, lItemType, lApplicationId, lDepartmentId;
    LPCWSTR lpctstrFileName, lpctstrName, lpctstrDesc;
    int lStorageId;
    LPCWSTR lpctstrSourceFile, lpctstrVersion;
    WCHAR *lptstrWorkingFile;
    int lBufferSize;
    unsigned ulFlags;
    int lWorkspaceProfileId;
    BOOL bLeaveOut;
    int lAttributeId;
    void *guidProject, *guidDocument;
    LPCWSTR pMimeType;
    unsigned handledRelations;
} AADOCCREATE_PARAM;

typedef struct
{
    int ulMask;
    int lSourceProjectId, lSourceDocumentId, lTargetProjectId, lTargetDocumentId;
    LPCWSTR lpctstrName, lpctstrDesc, lpctstrFileName, lpctstrWorkdir;
    unsigned ulFlags;
} AADOCMOVE_PARAM;

typedef struct
{
    unsigned uiMask;
    int iCount;
} AaDocumentsParam1;

typedef struct
{
    int iCount;
    int *ids;
    WCHAR **names;
} DATABUFFER;

static BOOL Fail(int iError)
{
    g_iLastError = iError;
    return FALSE;
}

static WCHAR *CopyText16(const void *pText)
{
    const WCHAR *s = pText;
    size_t n = 0;
    WCHAR *sCopy;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    sCopy = malloc((n + 1) * sizeof(WCHAR));
    memcpy(sCopy, s, (n + 1) * sizeof(WCHAR));
    return sCopy;
}

/* the first column of the statement's first row as a new UTF-16 string, NULL when none */
static WCHAR *StepText16(sqlite3_stmt *stmt)
{
    WCHAR *sText = NULL;
    if (stmt && sqlite3_step(stmt) == SQLITE_ROW)
        sText = CopyText16(sqlite3_column_text16(stmt, 0));
    sqlite3_finalize(stmt);
    return sText;
}

static int StepInt(sqlite3_stmt *stmt)
{
    int iValue = 0;
    if (stmt && sqlite3_step(stmt) == SQLITE_ROW)
        iValue = sqlite3_column_int(stmt, 0);
    sqlite3_finalize(stmt);
    return iValue;
}

/* runs a statement that changes the datasource; FALSE with the error id set when it fails */
static BOOL StepDone(sqlite3_stmt *stmt)
{
    int rc = stmt ? sqlite3_step(stmt) : SQLITE_ERROR;
    sqlite3_finalize(stmt);
    if (rc == SQLITE_CONSTRAINT)
        return Fail(PWSTUB_ERR_NAME_EXISTS);
    if (rc != SQLITE_DONE)
        return Fail(PWSTUB_ERR_SQL);
    return TRUE;
}

sqlite3_stmt *pwstub_Prepare(const char *sSql)
{
    sqlite3_stmt *stmt = NULL;
    if (!g_db)
        g_iLastError = PWSTUB_ERR_NOT_LOGGED_IN;
    else if (sqlite3_prepare_v2(g_db, sSql, -1, &stmt, NULL) != SQLITE_OK)
        g_iLastError = PWSTUB_ERR_SQL;
    return stmt;
}

char *pwstub_Utf8(LPCWSTR sText)
{
    size_t i, n = 0, iOut = 0;
    char *sOut;
    while (sText[n])
        n++;
    sOut = malloc(n * 3 + 1);
    for (i = 0; i < n; i++)
    {
        unsigned c = sText[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (sText[++i] - 0xDC00);
        if (c < 0x80)
            sOut[iOut++] = c;
        else if (c < 0x800)
        {
            sOut[iOut++] = 0xC0 | c >> 6;
            sOut[iOut++] = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            sOut[iOut++] = 0xE0 | c >> 12;
            sOut[iOut++] = 0x80 | ((c >> 6) & 0x3F);
            sOut[iOut++] = 0x80 | (c & 0x3F);
        }
        else
        {
            sOut[iOut++] = 0xF0 | c >> 18;
            sOut[iOut++] = 0x80 | ((c >> 12) & 0x3F);
            sOut[iOut++] = 0x80 | ((c >> 6) & 0x3F);
            sOut[iOut++] = 0x80 | (c & 0x3F);
        }
    }
    sOut[iOut] = 0;
    return sOut;
}

BOOL aaApi_Login(int lDsType, LPCWSTR lpctstrDSource, LPCWSTR lpctstrUser, LPCWSTR lpctstrPassword, LPCWSTR lpctstrSchema)
{
    char *sPath = pwstub_Utf8(lpctstrDSource);
    sqlite3_stmt *stmt;

    sqlite3_close(g_db);
    g_db = NULL;
    g_iUserId = 0;
    g_iHookCount = 0;
    if (sqlite3_open_v2(sPath, &g_db, SQLITE_OPEN_READWRITE, NULL) != SQLITE_OK)
    {
        sqlite3_close(g_db);
        g_db = NULL;
    }
    free(sPath);

    stmt = pwstub_Prepare("select o_userno from dms_user where o_username = ?1 collate nocase");
    sqlite3_bind_text16(stmt, 1, lpctstrUser, -1, SQLITE_TRANSIENT);
    g_iUserId = StepInt(stmt);
    return g_iUserId ? TRUE : Fail(PWSTUB_ERR_NOT_LOGGED_IN);
}

int aaApi_GetCurrentUserId(void)
{
    return g_iUserId;
}

BOOL aaApi_IsCurrentUserAdmin(void)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_admin from dms_user where o_userno = ?1");
    sqlite3_bind_int(stmt, 1, g_iUserId);
    return StepInt(stmt) != 0;
}

int aaApi_GetLastErrorId(void)
{
    return g_iLastError;
}

LPCWSTR aaApi_GetUserStringSetting(int lSettingId)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_value from dms_setting where o_userno = ?1 and o_settingno = ?2");
    sqlite3_bind_int(stmt, 1, g_iUserId);
    sqlite3_bind_int(stmt, 2, lSettingId);
    free(g_sSetting);
    g_sSetting = StepText16(stmt);
    return g_sSetting;
}

int aaApi_SelectDocument(int lProjectId, int lDocumentId)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_filename from dms_doc where o_projectno = ?1 and o_itemno = ?2");
    sqlite3_bind_int(stmt, 1, lProjectId);
    sqlite3_bind_int(stmt, 2, lDocumentId);
    free(g_sDocFileName);
    g_sDocFileName = NULL;
    if (stmt && sqlite3_step(stmt) == SQLITE_ROW)
        g_sDocFileName = CopyText16(sqlite3_column_text16(stmt, 0) ? sqlite3_column_text16(stmt, 0) : u"");
    sqlite3_finalize(stmt);
    return g_sDocFileName ? 1 : 0;
}

/* property 1 is the file name */
LPCWSTR aaApi_GetDocumentStringProperty(int lPropertyId, int lIndex)
{
    return lPropertyId == 1 && lIndex == 0 ? g_sDocFileName : NULL;
}

/* a NULL leaves a value as it is; a name or file name that another document of the folder has is refused */
BOOL aaApi_ModifyDocument(int lProjectId, int lDocumentId, int lFileType, int lItemType, int lApplicationId, int lDepartmentId, int lWorkspaceProfileId, LPCWSTR lpctstrFileName, LPCWSTR lpctstrName, LPCWSTR lpctstrDesc)
{
    sqlite3_stmt *stmt = pwstub_Prepare("update dms_doc set o_filename = coalesce(?3, o_filename), o_itemname = coalesce(?4, o_itemname), o_itemdesc = coalesce(?5, o_itemdesc) where o_projectno = ?1 and o_itemno = ?2");
    sqlite3_bind_int(stmt, 1, lProjectId);
    sqlite3_bind_int(stmt, 2, lDocumentId);
    sqlite3_bind_text16(stmt, 3, lpctstrFileName, -1, SQLITE_TRANSIENT);
    sqlite3_bind_text16(stmt, 4, lpctstrName, -1, SQLITE_TRANSIENT);
    sqlite3_bind_text16(stmt, 5, lpctstrDesc, -1, SQLITE_TRANSIENT);
    if (!StepDone(stmt))
        return FALSE;
    return sqlite3_changes(g_db) ? TRUE : Fail(PWSTUB_ERR_NOT_FOUND);
}

int aaApi_SelectTable(int lTableId)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_tabname from dms_tabl where o_tabno = ?1");
    sqlite3_bind_int(stmt, 1, lTableId);
    free(g_sTableName);
    g_sTableName = StepText16(stmt);
    return g_sTableName ? 1 : 0;
}

/* property 1 is the table's name */
LPCWSTR aaApi_GetTableStringProperty(int lPropertyId, int lIndex)
{
    return lPropertyId == 1 && lIndex == 0 ? g_sTableName : NULL;
}

/* keeps the rows of a select with its columns' names and types; returns the row count, -1 on error */
int aaApi_SqlSelect(LPCWSTR lpctstrStatement, void *pColumnBind, int *plColumnCount)
{
    sqlite3_stmt *stmt = NULL;
    int i, iColumn;

    for (i = 0; i < g_iSqlRows * g_iSqlColumns; i++)
        free(g_sqlValues[i]);
    for (i = 0; i < g_iSqlColumns; i++)
        free(g_sqlNames[i]);
    g_iSqlRows = g_iSqlColumns = 0;
    if (!g_db || sqlite3_prepare16_v2(g_db, lpctstrStatement, -1, &stmt, NULL) != SQLITE_OK)
    {
        g_iLastError = g_db ? PWSTUB_ERR_SQL : PWSTUB_ERR_NOT_LOGGED_IN;
        return -1;
    }

    g_iSqlColumns = sqlite3_column_count(stmt);
    g_sqlNames = realloc(g_sqlNames, g_iSqlColumns * sizeof(WCHAR *));
    g_sqlTypes = realloc(g_sqlTypes, g_iSqlColumns * sizeof(int));
    for (iColumn = 0; iColumn < g_iSqlColumns; iColumn++)
    {
        const char *sDeclType = sqlite3_column_decltype(stmt, iColumn);
        g_sqlNames[iColumn] = CopyText16(sqlite3_column_name16(stmt, iColumn));
        g_sqlTypes[iColumn] = !sDeclType ? 0 : strcasestr(sDeclType, "INT") ? SQLITE_INTEGER : strcasestr(sDeclType, "REAL") ? SQLITE_FLOAT : SQLITE_TEXT;
    }
    while (sqlite3_step(stmt) == SQLITE_ROW)
    {
        g_sqlValues = realloc(g_sqlValues, (g_iSqlRows + 1) * g_iSqlColumns * sizeof(WCHAR *));
        for (iColumn = 0; iColumn < g_iSqlColumns; iColumn++)
        {
            /* a column with no declared type takes the type of its first value */
            if (!g_sqlTypes[iColumn] && sqlite3_column_type(stmt, iColumn) != SQLITE_NULL)
                g_sqlTypes[iColumn] = sqlite3_column_type(stmt, iColumn);
            g_sqlValues[g_iSqlRows * g_iSqlColumns + iColumn] = CopyText16(sqlite3_column_text16(stmt, iColumn));
        }
        g_iSqlRows++;
    }
    sqlite3_finalize(stmt);
    *plColumnCount = g_iSqlColumns;
    return g_iSqlRows;
}

LPCWSTR aaApi_SqlSelectGetColumnName(int lColumnIndex)
{
    return lColumnIndex < g_iSqlColumns ? g_sqlNames[lColumnIndex] : NULL;
}

/* SQLite's type codes: 1 integer, 2 float, 3 text */
int aaApi_SqlSelectGetColumnType(int lColumnIndex)
{
    return lColumnIndex < g_iSqlColumns ? g_sqlTypes[lColumnIndex] : 0;
}

LPCWSTR aaApi_SqlSelectGetValue(int lRowIndex, int lColumnIndex)
{
    if (lRowIndex >= g_iSqlRows || lColumnIndex >= g_iSqlColumns)
        return NULL;
    return g_sqlValues[lRowIndex * g_iSqlColumns + lColumnIndex];
}

/* every folder with its path of names (or descriptions) joined by ?1 */
#define FOLDER_PATHS "with recursive paths(id, path) as (" \
    "select o_projectno, case when ?2 then o_projectdesc else o_projectname end from dms_proj where o_parentno = 0 " \
    "union all select p.o_projectno, paths.path || ?1 || case when ?2 then p.o_projectdesc else p.o_projectname end " \
    "from dms_proj p join paths on p.o_parentno = paths.id) "

BOOL aaApi_GetProjectNamePath2(int lProjectId, BOOL bUseDesc, WCHAR tchSeparator, WCHAR *lptstrBuffer, int lBufferSize)
{
    WCHAR sSeparator[2] = { tchSeparator, 0 };
    WCHAR *sPath;
    int iLength = 0;
    sqlite3_stmt *stmt = pwstub_Prepare(FOLDER_PATHS "select path from paths where id = ?3");
    sqlite3_bind_text16(stmt, 1, sSeparator, -1, SQLITE_TRANSIENT);
    sqlite3_bind_int(stmt, 2, bUseDesc);
    sqlite3_bind_int(stmt, 3, lProjectId);
    sPath = StepText16(stmt);
    if (!sPath)
        return Fail(PWSTUB_ERR_NOT_FOUND);
    while (sPath[iLength] && iLength < lBufferSize - 1)
    {
        lptstrBuffer[iLength] = sPath[iLength];
        iLength++;
    }
    lptstrBuffer[iLength] = 0;
    free(sPath);
    return TRUE;
}

/* the path's folders are separated by \ or / */
int aaApi_GetProjectIdByNamePath(LPCWSTR lpctstrPath)
{
    sqlite3_stmt *stmt = pwstub_Prepare(FOLDER_PATHS "select id from paths where path = trim(replace(?3, '/', ?1), ?1) collate nocase");
    sqlite3_bind_text(stmt, 1, "\\", -1, SQLITE_STATIC);
    sqlite3_bind_int(stmt, 2, 0);
    sqlite3_bind_text16(stmt, 3, lpctstrPath, -1, SQLITE_TRANSIENT);
    return StepInt(stmt);
}

/* saved searches as a data buffer: property 1 is the id, 6 the name */
static DATABUFFER *SelectQueries(sqlite3_stmt *stmt)
{
    DATABUFFER *buffer = calloc(1, sizeof(DATABUFFER));
    while (stmt && sqlite3_step(stmt) == SQLITE_ROW)
    {
        buffer->ids = realloc(buffer->ids, (buffer->iCount + 1) * sizeof(int));
        buffer->names = realloc(buffer->names, (buffer->iCount + 1) * sizeof(WCHAR *));
        buffer->ids[buffer->iCount] = sqlite3_column_int(stmt, 0);
        buffer->names[buffer->iCount] = CopyText16(sqlite3_column_text16(stmt, 1));
        buffer->iCount++;
    }
    sqlite3_finalize(stmt);
    return buffer;
}

/* the saved searches under a parent search that the user (0: shared) keeps in the folder (0: at the top) */
DATABUFFER *aaApi_SQueryDataBufferSelectSubItems2(int lParQueryId, int lUserId, int lProjectId)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_queryno, o_name from dms_squery where o_parentno = ?1 and o_userno = ?2 and o_projectno = ?3 order by o_queryno");
    sqlite3_bind_int(stmt, 1, lParQueryId);
    sqlite3_bind_int(stmt, 2, lUserId);
    sqlite3_bind_int(stmt, 3, lProjectId);
    return SelectQueries(stmt);
}

/* every saved search the user may see: the shared ones and the user's own */
DATABUFFER *aaApi_SQueryDataBufferSelectAll(void)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_queryno, o_name from dms_squery where o_userno in (0, ?1) order by o_queryno");
    sqlite3_bind_int(stmt, 1, g_iUserId);
    return SelectQueries(stmt);
}

int aaApi_DmsDataBufferGetCount(DATABUFFER *buffer)
{
    return buffer ? buffer->iCount : 0;
}

int aaApi_DmsDataBufferGetNumericProperty(DATABUFFER *buffer, int lPropertyId, int lIndex)
{
    return buffer && lPropertyId == 1 && lIndex < buffer->iCount ? buffer->ids[lIndex] : 0;
}

LPCWSTR aaApi_DmsDataBufferGetStringProperty(DATABUFFER *buffer, int lPropertyId, int lIndex)
{
    return buffer && lPropertyId == 6 && lIndex < buffer->iCount ? buffer->names[lIndex] : NULL;
}

void aaApi_DmsDataBufferFree(DATABUFFER *buffer)
{
    int i;
    if (!buffer)
        return;
    for (i = 0; i < buffer->iCount; i++)
        free(buffer->names[i]);
    free(buffer->ids);
    free(buffer->names);
    free(buffer);
}

static void CallHooks(int iHookId, int iHookType, void *pParam, int iAction)
{
    int i, iResult = 0;
    for (i = 0; i < g_iHookCount; i++)
    {
        if (g_hooks[i].iHookId == iHookId && g_hooks[i].iHookType == iHookType
            && g_hooks[i].pFunction(iHookId, iHookType, pParam, iAction, &iResult) != 2)
            break;
    }
}

/* the environment table of the document's folder, with the document's record id (0 when it has none) */
static int FindRecord(int iProjectId, int iDocumentId, char *sTable, int *piRecordId)
{
    char sSql[256];
    int iTableId = 0;
    sqlite3_stmt *stmt = pwstub_Prepare("select t.o_tabno, t.o_tabname from dms_proj p join dms_env e on e.o_envno = p.o_envno join dms_tabl t on t.o_tabno = e.o_tabno where p.o_projectno = ?1");
    sqlite3_bind_int(stmt, 1, iProjectId);
    if (stmt && sqlite3_step(stmt) == SQLITE_ROW)
    {
        iTableId = sqlite3_column_int(stmt, 0);
        snprintf(sTable, 128, "%s", (const char *)sqlite3_column_text(stmt, 1));
    }
    sqlite3_finalize(stmt);
    if (!iTableId)
        return Fail(PWSTUB_ERR_NOT_FOUND);

    snprintf(sSql, sizeof(sSql), "select a_attrno from %s where o_projectno = ?1 and o_itemno = ?2", sTable);
    stmt = pwstub_Prepare(sSql);
    sqlite3_bind_int(stmt, 1, iProjectId);
    sqlite3_bind_int(stmt, 2, iDocumentId);
    *piRecordId = StepInt(stmt);
    return iTableId;
}

/* creates the record when *piRecordId is 0, then sets its columns */
static BOOL WriteRecord(const char *sTable, int *piRecordId, int iProjectId, int iDocumentId, int iCount, const char **columns, const char **values)
{
    char sSql[512];
    sqlite3_stmt *stmt;
    int i;

    if (!*piRecordId)
    {
        snprintf(sSql, sizeof(sSql), "insert into %s (o_projectno, o_itemno) values (?1, ?2)", sTable);
        stmt = pwstub_Prepare(sSql);
        sqlite3_bind_int(stmt, 1, iProjectId);
        sqlite3_bind_int(stmt, 2, iDocumentId);
        if (!StepDone(stmt))
            return FALSE;
        *piRecordId = (int)sqlite3_last_insert_rowid(g_db);
    }
    for (i = 0; i < iCount; i++)
    {
        snprintf(sSql, sizeof(sSql), "update %s set %s = ?1 where a_attrno = ?2", sTable, columns[i]);
        stmt = pwstub_Prepare(sSql);
        sqlite3_bind_text(stmt, 1, values[i], -1, SQLITE_TRANSIENT);
        sqlite3_bind_int(stmt, 2, *piRecordId);
        if (!StepDone(stmt))
            return FALSE;
    }
    return TRUE;
}

/* Explorer's attribute form: fills in (1030) or edits (1031) the document's attribute record */
BOOL pwstub_SetDocumentAttributes(int iProjectId, int iDocumentId, int iCount, const char **columns, const char **values)
{
    char sTable[128];
    AAEALINKAGE linkage = { 0, { iProjectId, iDocumentId } };
    AALINKDATA_HOOK_PARAM param = { 0, 0, &linkage, 0 };
    int iAction;

    param.lTableId = FindRecord(iProjectId, iDocumentId, sTable, &param.lAttributeRecordId);
    if (!param.lTableId)
        return FALSE;
    iAction = param.lAttributeRecordId ? ACTION_UPDATE_LINK_DATA : ACTION_CREATE_LINK_DATA;
    CallHooks(HOOK_UPDATE_LINK_DATA, AAPREHOOK, &param, iAction);
    if (!WriteRecord(sTable, &param.lAttributeRecordId, iProjectId, iDocumentId, iCount, columns, values))
        return FALSE;
    CallHooks(HOOK_UPDATE_LINK_DATA, AAPOSTHOOK, &param, iAction);
    return TRUE;
}

/* Explorer's new-document form: creates the document in the folder, with an attribute
   record when columns are given; returns the new document's id, 0 when it fails */
int pwstub_CreateDocument(int iProjectId, const char *sFileName, const char *sName, const char *sDesc, const char *sSourceFile, const char *sMimeType, int iCount, const char **columns, const char **values)
{
    char sTable[128];
    AADOCCREATE_PARAM param = { 0 };
    sqlite3_stmt *texts = pwstub_Prepare("select ?1, ?2, ?3, ?4, ?5");
    sqlite3_stmt *stmt;
    int iTableId = 0, iDocumentId;

    /* the block's strings in UTF-16, kept until the texts statement ends */
    sqlite3_bind_text(texts, 1, sFileName, -1, SQLITE_STATIC);
    sqlite3_bind_text(texts, 2, sName, -1, SQLITE_STATIC);
    sqlite3_bind_text(texts, 3, sDesc, -1, SQLITE_STATIC);
    sqlite3_bind_text(texts, 4, sSourceFile, -1, SQLITE_STATIC);
    sqlite3_bind_text(texts, 5, sMimeType, -1, SQLITE_STATIC);
    if (!texts || sqlite3_step(texts) != SQLITE_ROW)
    {
        sqlite3_finalize(texts);
        return 0;
    }
    param.lProjectId = iProjectId;
    param.lpctstrFileName = sqlite3_column_text16(texts, 0);
    param.lpctstrName = sqlite3_column_text16(texts, 1);
    param.lpctstrDesc = sqlite3_column_text16(texts, 2);
    param.lpctstrSourceFile = sqlite3_column_text16(texts, 3);
    param.pMimeType = sqlite3_column_text16(texts, 4);
    CallHooks(HOOK_CREATE_DOCUMENT, AAPREHOOK, &param, ACTION_CREATE_DOCUMENT);

    iDocumentId = StepInt(pwstub_Prepare("select coalesce(max(o_itemno), 0) + 1 from dms_doc"));
    stmt = pwstub_Prepare("insert into dms_doc (o_projectno, o_itemno, o_filename, o_itemname, o_itemdesc, o_mimetype) values (?1, ?6, ?2, ?3, ?4, ?5)");
    sqlite3_bind_int(stmt, 1, iProjectId);
    sqlite3_bind_int(stmt, 6, iDocumentId);
    sqlite3_bind_text(stmt, 2, sFileName, -1, SQLITE_STATIC);
    sqlite3_bind_text(stmt, 3, sName, -1, SQLITE_STATIC);
    sqlite3_bind_text(stmt, 4, sDesc, -1, SQLITE_STATIC);
    sqlite3_bind_text(stmt, 5, sMimeType, -1, SQLITE_STATIC);
    if (StepDone(stmt))
    {
        param.lDocumentId = iDocumentId;
        if (iCount > 0)
            iTableId = FindRecord(iProjectId, param.lDocumentId, sTable, &param.lAttributeId);
        if (iCount <= 0 || (iTableId && WriteRecord(sTable, &param.lAttributeId, iProjectId, param.lDocumentId, iCount, columns, values)))
            CallHooks(HOOK_CREATE_DOCUMENT, AAPOSTHOOK, &param, ACTION_CREATE_DOCUMENT);
    }
    sqlite3_finalize(texts);
    return param.lDocumentId;
}

/* Explorer's copy into another folder; returns the copy's document id, 0 when it fails (no such document or target folder) */
int pwstub_CopyDocument(int iProjectId, int iDocumentId, int iTargetProjectId)
{
    AADOCMOVE_PARAM param = { 0, iProjectId, iDocumentId, iTargetProjectId, 0 };
    sqlite3_stmt *source = pwstub_Prepare("select o_itemname, o_itemdesc, o_filename from dms_doc where o_projectno = ?1 and o_itemno = ?2 and ?3 in (select o_projectno from dms_proj)");
    sqlite3_stmt *stmt;
    int iNewDocumentId;

    sqlite3_bind_int(source, 1, iProjectId);
    sqlite3_bind_int(source, 2, iDocumentId);
    sqlite3_bind_int(source, 3, iTargetProjectId);
    if (!source || sqlite3_step(source) != SQLITE_ROW)
    {
        sqlite3_finalize(source);
        return Fail(PWSTUB_ERR_NOT_FOUND);
    }
    param.lpctstrName = sqlite3_column_text16(source, 0);
    param.lpctstrDesc = sqlite3_column_text16(source, 1);
    param.lpctstrFileName = sqlite3_column_text16(source, 2);
    CallHooks(HOOK_CREATE_DOCUMENT, AAPREHOOK, &param, ACTION_COPY_DOCUMENT);

    iNewDocumentId = StepInt(pwstub_Prepare("select max(o_itemno) + 1 from dms_doc"));
    stmt = pwstub_Prepare("insert into dms_doc (o_projectno, o_itemno, o_itemname, o_itemdesc, o_filename, o_mimetype) select ?3, ?4, o_itemname, o_itemdesc, o_filename, o_mimetype from dms_doc where o_projectno = ?1 and o_itemno = ?2");
    sqlite3_bind_int(stmt, 1, iProjectId);
    sqlite3_bind_int(stmt, 2, iDocumentId);
    sqlite3_bind_int(stmt, 3, iTargetProjectId);
    sqlite3_bind_int(stmt, 4, iNewDocumentId);
    if (StepDone(stmt))
    {
        param.lTargetDocumentId = iNewDocumentId;
        CallHooks(HOOK_CREATE_DOCUMENT, AAPOSTHOOK, &param, ACTION_COPY_DOCUMENT);
    }
    sqlite3_finalize(source);
    return param.lTargetDocumentId;
}

/* Explorer's check-in of documents */
BOOL pwstub_CheckInDocuments(int iCount, const int *projectIds, const int *documentIds)
{
    AaDocumentsParam1 *param = malloc(sizeof(AaDocumentsParam1) + iCount * sizeof(AaDocItem *));
    AaDocItem *items = malloc(iCount * sizeof(AaDocItem));
    AaDocItem **ppItems = (AaDocItem **)(param + 1);
    sqlite3_stmt *stmt;
    BOOL bDone = TRUE;
    int i;

    param->uiMask = 0;
    param->iCount = iCount;
    for (i = 0; i < iCount; i++)
    {
        items[i].lProjectId = projectIds[i];
        items[i].lDocumentId = documentIds[i];
        ppItems[i] = &items[i];
    }
    CallHooks(HOOK_CHECKIN_DOCUMENT, AAPREHOOK, param, 0);
    for (i = 0; i < iCount && bDone; i++)
    {
        stmt = pwstub_Prepare("update dms_doc set o_checkedout = 0 where o_projectno = ?1 and o_itemno = ?2");
        sqlite3_bind_int(stmt, 1, projectIds[i]);
        sqlite3_bind_int(stmt, 2, documentIds[i]);
        bDone = StepDone(stmt) && (sqlite3_changes(g_db) || Fail(PWSTUB_ERR_NOT_FOUND));
    }
    if (bDone)
        CallHooks(HOOK_CHECKIN_DOCUMENT, AAPOSTHOOK, param, 0);
    free(items);
    free(param);
    return bDone;
}
