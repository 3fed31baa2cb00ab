/* Part of the stand-in for the platform: the calls of user32.dll that the parts make, for Mono on
 * Linux. Mapped by the <dllmap> entries in bin/ElreVia.exe.config and in the .dll.config of the part
 * that calls it. */
#include <unistd.h>

/* Waits until the thread has new messages. Mono's Windows Forms keep the message queue in managed
 * code, out of this library's sight: it waits one short slice (10 ms), after which the caller's
 * DoEvents handles what has come in. */
int WaitMessage(void)
{
    usleep(10000);
    return 1;
}
