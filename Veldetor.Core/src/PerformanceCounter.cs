/*
 * Measures elapsed time with the Windows high-resolution counter: Start and Stop record raw
 * counter values, and Duration turns their difference into nanoseconds per iteration.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Veldetor.Core
{
    public class PerformanceCounter
    {
        [DllImport("KERNEL32")]
        private static extern bool QueryPerformanceCounter(out long
        lpPerformanceCount);
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long
        lpFrequency);
        private long start;
        private long stop;
        private long frequency;
        private decimal multiplier = new decimal(1.0e9);
        public PerformanceCounter()
        {
            // The constructor throws when the system reports no usable high-resolution counter.
            if (QueryPerformanceFrequency(out frequency) == false)
            {
                throw new Win32Exception();
            }
        }
        public void Start()
        {
            QueryPerformanceCounter(out start);
        }
        public void Stop()
        {
            QueryPerformanceCounter(out stop);
        }
        /// <summary>
        /// Ticks times 1e9 over ticks per second gives nanoseconds; for example, 5,000 ticks at
        /// 10,000,000 per second over 10 iterations is 50,000 ns each. Zero iterations gives
        /// Infinity or NaN.
        /// </summary>
        public double Duration(int iterations)
        {
            return ((stop - start) * (double)multiplier / frequency / iterations);
        }
    }
}
