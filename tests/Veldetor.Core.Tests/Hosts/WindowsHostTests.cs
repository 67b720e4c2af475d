/*
 * Checks FileIcon's icon and image sizes for a temporary file, and the PerformanceCounter's timing
 * of a short sleep.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using Veldetor.Core;
using Xunit;

namespace Veldetor.Core.Tests.Hosts
{
    public class WindowsHostTests
    {
        [Fact]
        public void FileIcon_GivesSmallAndLargeIconsAndImages()
        {
            string file = Path.GetTempFileName();
            try
            {
                Assert.Equal(new Size(16, 16), FileIcon.SmallIcon(file).Size);
                Assert.Equal(new Size(32, 32), FileIcon.LargeIcon(file).Size);
                Assert.Equal(new Size(16, 16), FileIcon.SmallImage(file).Size);
                Assert.Equal(new Size(32, 32), FileIcon.LargeImage(file).Size);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PerformanceCounter_MeasuresNanosecondsPerIteration()
        {
            PerformanceCounter counter = new PerformanceCounter();
            counter.Start();
            Thread.Sleep(20);
            counter.Stop();

            // Duration(1) is the time of one iteration in nanoseconds. A 20 ms sleep gives at
            // least 20e6, and the upper bound of 10 s leaves room for a slow machine.
            Assert.InRange(counter.Duration(1), 20e6, 10e9);
        }
    }
}
