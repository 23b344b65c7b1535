/*
 * Stand-in for ProjectWise's dmsgen.dll, built as libdmsgen.so: aaApi_AddHook keeps the
 * hook in the session of the stand-in's libdmscli.so, whose user actions call it back.
 */
#include "pwstub.h"

BOOL aaApi_AddHook(int lHookId, int lHookType, HOOKFUNC pFunction)
{
    if (g_iHookCount == PWSTUB_MAX_HOOKS)
        return FALSE;
    g_hooks[g_iHookCount].iHookId = lHookId;
    g_hooks[g_iHookCount].iHookType = lHookType;
    g_hooks[g_iHookCount].pFunction = pFunction;
    g_iHookCount++;
    return TRUE;
}
