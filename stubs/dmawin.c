/*
 * Stand-in for ProjectWise Explorer's dmawin.dll, built as libdmawin.so. There are no
 * real windows here: aaApi_UpdateDocumentWindows counts its calls, and
 * pwstub_GetDocumentWindowUpdates lets the example and the tests read the count.
 */
#include "pwstub.h"

static int g_iWindowUpdates;

BOOL aaApi_UpdateDocumentWindows(void)
{
    g_iWindowUpdates++;
    return TRUE;
}

int pwstub_GetDocumentWindowUpdates(void)
{
    return g_iWindowUpdates;
}
