/*
 * Times a delegate with a Stopwatch and writes the label and elapsed time to Trace, even when the
 * delegate throws; the exception still propagates.
 */
using System.Diagnostics;

namespace Veldetor.Core
{
    public static class PerfUtil
    {

        public delegate void PerfAction();

        public static void Measure(string label, PerfAction action)
        {
            Stopwatch sw = new Stopwatch();

            sw.Start();

            try
            {
                action();
            }
            finally
            {
                Trace.WriteLine("Perf: " + label + ": " + sw.Elapsed.ToString());
            }
        }
    }
}
