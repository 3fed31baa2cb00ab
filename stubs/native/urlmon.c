/* Part of the stand-in for the platform: the calls of urlmon.dll (the URL moniker session) that the
 * parts make, for Mono on Linux. Mapped by the <dllmap> entries in the .dll.config of the part that
 * calls it (025 Store). */
#include <string.h>

#define URLMON_OPTION_USERAGENT 0x10000001
#define S_OK 0
#define E_INVALIDARG ((int)0x80070057)

static char s_userAgent[1024];

/* Sets an option of this process's URL session. The user agent option keeps the agent text (up to
 * dwBufferLength characters) for the session's later requests; other options are not known here. */
int UrlMkSetSessionOption(int dwOption, const char *pBuffer, int dwBufferLength, int dwReserved)
{
    (void)dwReserved;
    if (dwOption != URLMON_OPTION_USERAGENT || pBuffer == 0 || dwBufferLength < 0)
        return E_INVALIDARG;
    if (dwBufferLength >= (int)sizeof(s_userAgent))
        dwBufferLength = sizeof(s_userAgent) - 1;
    memcpy(s_userAgent, pBuffer, (size_t)dwBufferLength);
    s_userAgent[dwBufferLength] = 0;
    return S_OK;
}
