/* Stand-in for the Windows session API that CheckUserSessionAvailability calls
 * (WTSGetActiveConsoleSessionId from Kernel32.dll, WTSQuerySessionInformation and WTSFreeMemory
 * from Wtsapi32.dll). The console session is the number in STANDIN_CONSOLE_SESSION, in the connect
 * state WTSActive; unset, there is none (0xFFFFFFFF). Loaded with LD_PRELOAD as libWtsapi32.so. */
#include <stdlib.h>

#define NO_SESSION 0xFFFFFFFFu
#define WTS_CONNECT_STATE 8
#define WTS_ACTIVE 0

unsigned int WTSGetActiveConsoleSessionId(void)
{
    const char *session = getenv("STANDIN_CONSOLE_SESSION");
    return session && *session ? (unsigned int)strtoul(session, NULL, 10) : NO_SESSION;
}

int WTSQuerySessionInformation(void *server, int sessionId, int infoClass, void **buffer, int *bytesReturned)
{
    (void)server;
    if (infoClass != WTS_CONNECT_STATE || (unsigned int)sessionId != WTSGetActiveConsoleSessionId())
        return 0;
    int *state = malloc(sizeof *state);
    *state = WTS_ACTIVE;
    *buffer = state;
    *bytesReturned = sizeof *state;
    return 1;
}

void WTSFreeMemory(void *pointer)
{
    free(pointer);
}
