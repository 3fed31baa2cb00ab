/* Part of the stand-in for the platform: the calls of shell32.dll that the parts make, for Mono on
 * Linux. Mapped by the <dllmap> entries in the .dll.config of the part that calls it. */
#include <stdint.h>

/* Gets the shell's icon of a file. This desktop has no shell image list from which an icon (or its
 * index) could be taken, so no icon is found: the call fails (0) and leaves the structure as it was,
 * and the caller shows its own icon. */
uintptr_t SHGetFileInfo(const char *pszPath, unsigned int dwFileAttributes, void *psfi, unsigned int cbSizeFileInfo,
                        unsigned int uFlags)
{
    (void)pszPath; (void)dwFileAttributes; (void)psfi; (void)cbSizeFileInfo; (void)uFlags;
    return 0;
}
