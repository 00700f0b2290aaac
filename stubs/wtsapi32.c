/*
 * Stand-in for Windows' Terminal Services API (wtsapi32.dll), which this
 * machine lacks. General/UniTerminalServer.cs imports it to find the client
 * address of a Remote Desktop session. There are no terminal-server sessions
 * on this host, so it reports none: no sessions to enumerate and no session
 * information to query. Built into libwtsapi32.so (and libWtsapi32.dll.so, the
 * other spelling the code imports) beside the programs that load the library.
 */
#include <stdlib.h>

static int wts_server;

void *WTSOpenServer(const char *serverName)
{
    (void)serverName;
    return &wts_server;
}

void WTSCloseServer(void *server)
{
    (void)server;
}

int WTSEnumerateSessions(void *server, int reserved, int version, void **sessionInfo, int *count)
{
    (void)server; (void)reserved; (void)version;
    *sessionInfo = NULL;
    *count = 0;
    return 1;
}

int WTSQuerySessionInformation(void *server, int sessionId, int infoClass, void **buffer, unsigned int *bytesReturned)
{
    (void)server; (void)sessionId; (void)infoClass;
    *buffer = NULL;
    *bytesReturned = 0;
    return 0;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
