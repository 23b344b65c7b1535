/* Stand-in for the ProjectWise API (see dmscli.c): what the stand-in's libraries share. */
#ifndef PWSTUB_H
#define PWSTUB_H

#include <stdint.h>
#include <sqlite3.h>

typedef int BOOL;
typedef uint16_t WCHAR;
typedef const WCHAR *LPCWSTR;

#define TRUE 1
#define FALSE 0

/* hook types and the hook ids and actions the stand-in's user actions call */
#define AAPREHOOK 1
#define AAPOSTHOOK 3
#define HOOK_CREATE_DOCUMENT 1202
#define HOOK_CHECKIN_DOCUMENT 1210
#define HOOK_UPDATE_LINK_DATA 1218
#define ACTION_CREATE_DOCUMENT 1000
#define ACTION_COPY_DOCUMENT 1002
#define ACTION_CREATE_LINK_DATA 1030
#define ACTION_UPDATE_LINK_DATA 1031

/* the stand-in's own error ids */
#define PWSTUB_ERR_NOT_LOGGED_IN 1
#define PWSTUB_ERR_NOT_FOUND 2
#define PWSTUB_ERR_NAME_EXISTS 3
#define PWSTUB_ERR_SQL 4

typedef int (*HOOKFUNC)(int hookId, int hookType, void *aParam1, int aParam2, int *pResult);

typedef struct
{
    int iHookId;
    int iHookType;
    HOOKFUNC pFunction;
} PWSTUB_HOOK;

#define PWSTUB_MAX_HOOKS 64
extern PWSTUB_HOOK g_hooks[PWSTUB_MAX_HOOKS];
extern int g_iHookCount;

sqlite3_stmt *pwstub_Prepare(const char *sSql);
char *pwstub_Utf8(LPCWSTR sText);
int aaApi_GetCurrentUserId(void);

#endif
