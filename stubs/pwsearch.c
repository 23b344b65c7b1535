/*
 * Stand-in for the native search wrapper PWSearchWrapperX64.dll, built as
 * libPWSearchWrapperX64.so over the session of the stand-in's libdmscli.so.
 * It exports only the entry points that return int arrays, the ones PWSearch can call
 * on Mono (see PROJECTWISE.md); they search the datasource and return arrays allocated
 * with malloc, which PWSearch frees. Patterns take * and ? as wildcards.
 * Not rebuilt: full-text search (the full-text arguments are taken and ignored).
 */
#include <stdio.h>
#include <stdlib.h>
#include "pwstub.h"

#define PATTERN(x) "replace(replace(" x ", '*', '%'), '?', '_')"

/* the first column (and the second, when asked) of each row that the filter lets through */
static int Collect(sqlite3_stmt *stmt, BOOL (*Filter)(sqlite3_stmt *, void *), void *pFilterArgs, int **ppFirst, int **ppSecond)
{
    int iCount = 0;
    *ppFirst = NULL;
    if (ppSecond)
        *ppSecond = NULL;
    while (stmt && sqlite3_step(stmt) == SQLITE_ROW)
    {
        if (Filter && !Filter(stmt, pFilterArgs))
            continue;
        *ppFirst = realloc(*ppFirst, (iCount + 1) * sizeof(int));
        (*ppFirst)[iCount] = sqlite3_column_int(stmt, 0);
        if (ppSecond)
        {
            *ppSecond = realloc(*ppSecond, (iCount + 1) * sizeof(int));
            (*ppSecond)[iCount] = sqlite3_column_int(stmt, 1);
        }
        iCount++;
    }
    sqlite3_finalize(stmt);
    return iCount;
}

typedef struct
{
    LPCWSTR *names;
    LPCWSTR *values;
    int iSize;
} PAIRS;

/* TRUE when, for each pair, the statement made from sSqlFormat (with sTable and the pair's name
   in its %s) counts a row for ?1 = iFirstId, ?2 = iSecondId, ?3 = the value and ?4 = the name */
static BOOL MatchesAll(PAIRS *pairs, const char *sSqlFormat, const char *sTable, int iFirstId, int iSecondId)
{
    int i;
    for (i = 0; i < pairs->iSize; i++)
    {
        char sSql[512];
        char *sName = pwstub_Utf8(pairs->names[i]);
        sqlite3_stmt *stmt;
        int iFound;
        snprintf(sSql, sizeof(sSql), sSqlFormat, sTable, sName);
        free(sName);
        stmt = pwstub_Prepare(sSql);
        sqlite3_bind_int(stmt, 1, iFirstId);
        sqlite3_bind_int(stmt, 2, iSecondId);
        sqlite3_bind_text16(stmt, 3, pairs->values[i], -1, SQLITE_STATIC);
        sqlite3_bind_text16(stmt, 4, pairs->names[i], -1, SQLITE_STATIC);
        iFound = stmt && sqlite3_step(stmt) == SQLITE_ROW && sqlite3_column_int(stmt, 0) > 0;
        sqlite3_finalize(stmt);
        if (!iFound)
            return FALSE;
    }
    return TRUE;
}

/* a rich project that has each of the property values */
static BOOL HasProperties(sqlite3_stmt *project, void *pArgs)
{
    return MatchesAll(pArgs, "select count(*) from dms_projprop where o_projectno = ?1 and o_propname = ?4 and o_propvalue = ?3", "", sqlite3_column_int(project, 0), 0);
}

/* a document whose attribute record (in its folder's environment table, column 2) matches each pattern */
static BOOL HasAttributes(sqlite3_stmt *document, void *pArgs)
{
    return MatchesAll(pArgs, "select count(*) from %s where o_projectno = ?1 and o_itemno = ?2 and %s like replace(replace(?3, '*', '%%'), '?', '_')",
        (const char *)sqlite3_column_text(document, 2), sqlite3_column_int(document, 0), sqlite3_column_int(document, 1));
}

/* the documents of folder ?1 (and its subfolders when ?2) matching the name ?3, file name ?4 and
   description ?5 patterns (an empty one matches all), originals only when ?6, environment ?7 (0 any) */
static sqlite3_stmt *PrepareDocumentSearch(void)
{
    return pwstub_Prepare("with recursive folders(id) as (select ?1 union select p.o_projectno from dms_proj p join folders f on p.o_parentno = f.id where ?2) "
        "select d.o_projectno, d.o_itemno, t.o_tabname from dms_doc d join dms_proj p on p.o_projectno = d.o_projectno "
        "left join dms_env e on e.o_envno = p.o_envno left join dms_tabl t on t.o_tabno = e.o_tabno "
        "where d.o_projectno in folders "
        "and (coalesce(?3, '') = '' or d.o_itemname like " PATTERN("?3") ") "
        "and (coalesce(?4, '') = '' or d.o_filename like " PATTERN("?4") ") "
        "and (coalesce(?5, '') = '' or d.o_itemdesc like " PATTERN("?5") ") "
        "and (not ?6 or d.o_original = 0) and (?7 <= 0 or p.o_envno = ?7) "
        "order by d.o_projectno, d.o_itemno");
}

int GetSavedSearchId(LPCWSTR sSearchName)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_queryno from dms_squery where o_name = ?1 collate nocase and o_userno in (0, ?2) order by o_userno desc");
    int iId = 0;
    sqlite3_bind_text16(stmt, 1, sSearchName, -1, SQLITE_STATIC);
    sqlite3_bind_int(stmt, 2, aaApi_GetCurrentUserId());
    if (stmt && sqlite3_step(stmt) == SQLITE_ROW)
        iId = sqlite3_column_int(stmt, 0);
    sqlite3_finalize(stmt);
    return iId;
}

int SearchForProjectsByName(LPCWSTR sProjectName, int **ppProjects, int *piCountP)
{
    sqlite3_stmt *stmt = pwstub_Prepare("select o_projectno from dms_proj where o_projectname like " PATTERN("?1") " order by o_projectno");
    sqlite3_bind_text16(stmt, 1, sProjectName, -1, SQLITE_STATIC);
    *piCountP = Collect(stmt, NULL, NULL, ppProjects, NULL);
    return *piCountP;
}

int SearchForProjectsByProperties(LPCWSTR sProjectType, LPCWSTR *propertyNames, LPCWSTR *propertyValues, int iSize, int **ppProjects, int *piCountP)
{
    PAIRS pairs = { propertyNames, propertyValues, iSize };
    sqlite3_stmt *stmt = pwstub_Prepare("select p.o_projectno from dms_proj p join dms_class c on c.o_classno = p.o_classno where c.o_classname = ?1 order by p.o_projectno");
    sqlite3_bind_text16(stmt, 1, sProjectType, -1, SQLITE_STATIC);
    *piCountP = Collect(stmt, HasProperties, &pairs, ppProjects, NULL);
    return *piCountP;
}

int SearchForDocumentsMinMemory(int iProjectId, BOOL bIncludeSubFolders, LPCWSTR sFullTextSearchString, BOOL bWholePhrase, BOOL bAnyWord, BOOL bSearchAttributes,
    LPCWSTR sDocumentName, LPCWSTR sFileName, LPCWSTR sDocumentDescription, BOOL bOriginalsOnly, int iEnvironmentId,
    LPCWSTR *arAttributeNames, LPCWSTR *arAttributeValues, int iSize, int **ppProjects, int **ppDocumentIds)
{
    PAIRS pairs = { arAttributeNames, arAttributeValues, iSize };
    sqlite3_stmt *stmt = PrepareDocumentSearch();
    sqlite3_bind_int(stmt, 1, iProjectId);
    sqlite3_bind_int(stmt, 2, bIncludeSubFolders);
    sqlite3_bind_text16(stmt, 3, sDocumentName, -1, SQLITE_STATIC);
    sqlite3_bind_text16(stmt, 4, sFileName, -1, SQLITE_STATIC);
    sqlite3_bind_text16(stmt, 5, sDocumentDescription, -1, SQLITE_STATIC);
    sqlite3_bind_int(stmt, 6, bOriginalsOnly);
    sqlite3_bind_int(stmt, 7, iEnvironmentId);
    return Collect(stmt, HasAttributes, &pairs, ppProjects, ppDocumentIds);
}

/* the documents that the saved search's criteria find */
int SearchForDocumentsByQueryIdMinMemory(int iQueryId, int **ppProjects, int **ppDocumentIds)
{
    sqlite3_stmt *query = pwstub_Prepare("select o_searchproj, o_subfolders, o_docname, o_filename, o_docdesc, o_originals, o_envno from dms_squery where o_queryno = ?1");
    sqlite3_stmt *stmt;
    int i;

    sqlite3_bind_int(query, 1, iQueryId);
    *ppProjects = *ppDocumentIds = NULL;
    if (!query || sqlite3_step(query) != SQLITE_ROW)
    {
        sqlite3_finalize(query);
        return 0;
    }
    stmt = PrepareDocumentSearch();
    for (i = 0; i < 7; i++)
        sqlite3_bind_value(stmt, i + 1, sqlite3_column_value(query, i));
    sqlite3_finalize(query);
    return Collect(stmt, NULL, NULL, ppProjects, ppDocumentIds);
}
