/* Stand-in for Windows' kernel32.dll, for running the wrappers off Windows: only Sleep, which the
 * wrappers call (stubs/Stubs.targets builds it into kernel32.dll.so). */
#include <errno.h>
#include <time.h>

void Sleep(int dwMilliseconds)
{
    struct timespec left = { dwMilliseconds / 1000, dwMilliseconds % 1000 * 1000000L };
    while (nanosleep(&left, &left) && errno == EINTR)
        ;
}
