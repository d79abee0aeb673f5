/* Stand-in for the Windows debugger's output window. log4net's OutputDebugStringAppender calls
 * Kernel32's OutputDebugString, which Mono on Linux does not have; log4net.dll.config beside this
 * file maps that call here, and each message is written to standard error. */
#include <stdio.h>

void OutputDebugString(const char *message)
{
    fputs(message, stderr);
    fflush(stderr);
}
