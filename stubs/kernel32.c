/*
 * Stand-in for kernel32.dll's QueryPerformanceCounter and QueryPerformanceFrequency
 * (Veldetor.Core.PerformanceCounter): the counter is the monotonic clock in nanoseconds,
 * so the frequency is 1e9 per second. Both return TRUE (1) as the Win32 functions do.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;

    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
