/*
 * Exercises the shared application utilities: culture scopes that restore the thread's cultures on
 * disposal, LINQ helpers, timing traced through Trace, the process-wide object cache with its weak
 * entries, and a named thread pool. TelraraApp.Cache and the named pool are shared by the whole
 * process, and results are read through a captured trace listener and forced garbage collections.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using Veldetor.Core;
using Xunit;

namespace Veldetor.Core.Tests.Utilities
{
    public class AppUtilityTests
    {
        class Entry { }
        class DerivedEntry : Entry { }

        /// <summary>
        /// Appends under a lock, because trace output may come from other threads.
        /// </summary>
        class LineListener : TraceListener
        {
            public string Text = "";
            public override void Write(string message) { lock (this) Text += message; }
            public override void WriteLine(string message) { lock (this) Text += message + "\n"; }
        }

        [Fact]
        public void SwitchCulture_SwitchesAndRestoresThreadCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            CultureInfo beforeUI = Thread.CurrentThread.CurrentUICulture;
            CultureInfo telrara = TelraraApp.TelraraCulture;
            // a UI culture other than the formatting culture comes back as it was
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            // To sets both the formatting and the UI culture; nl-BE writes 1.5 with a decimal
            // comma.
            using (SwitchCulture.To("nl-BE"))
            {
                Assert.Equal("nl-BE", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("nl-BE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("1,5", 1.5.ToString());
            }
            Assert.Equal(before, Thread.CurrentThread.CurrentCulture);
            // The UI culture comes back as fr-FR on its own, not as the formatting culture.
            Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            Thread.CurrentThread.CurrentUICulture = beforeUI;

            // Nested scopes: the inner one wins while open, and disposing both in reverse order
            // restores the culture from before the outer one.
            using (SwitchCulture.To(new CultureInfo("de-DE")))
            using (SwitchCulture.ToTelraraCulture())
                Assert.Equal(telrara, Thread.CurrentThread.CurrentCulture);
            Assert.Equal(before, Thread.CurrentThread.CurrentCulture);
        }

        [Fact]
        public void TelraraLinqExtensions_ExistsAndAllAndNotNull()
        {
            Assert.True(new[] { 2, 4 }.ExistsAndAll(i => i % 2 == 0));
            Assert.False(new[] { 2, 3 }.ExistsAndAll(i => i % 2 == 0));
            // Unlike Enumerable.All, an empty sequence gives false.
            Assert.False(new int[0].ExistsAndAll(i => true));
            Assert.Throws<ArgumentNullException>(() => ((int[])null).ExistsAndAll(i => true));
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.ExistsAndAll(null));
            Assert.Equal(new[] { "a", "b" }, new[] { "a", null, "b" }.NotNull());
        }

        [Fact]
        public void PerfUtil_MeasureTracesTimeAlsoWhenActionThrows()
        {
            var listener = new LineListener();
            Trace.Listeners.Add(listener);
            try
            {
                bool ran = false;
                PerfUtil.Measure("quick job", () => ran = true);
                Assert.True(ran);
                // The exception leaves Measure unchanged, yet the time is still traced, as the
                // second check below shows.
                Assert.Throws<InvalidOperationException>(() => PerfUtil.Measure("failing job", () => { throw new InvalidOperationException(); }));
            }
            finally
            {
                // Removed in finally, so a failed assertion can't leave the listener in the global
                // list.
                Trace.Listeners.Remove(listener);
            }
            Assert.Matches(@"Perf: quick job: \d\d:\d\d:\d\d", listener.Text);
            Assert.Contains("Perf: failing job: ", listener.Text);
        }

        /// <summary>
        /// NoInlining keeps the thread and the entry out of the test method's frame, so nothing
        /// there holds the entry during the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddOnOtherThread(ObjectCache cache, Guid id)
        {
            // The object is only referenced from a finished thread, so a collection can take it.
            var t = new Thread(() => cache.AddObject(id, new Entry()));
            t.Start();
            t.Join();
        }

        [Fact]
        public void ObjectCache_KeepsWeakEntriesRemovesTypesAndCleansUp()
        {
            ObjectCache cache = TelraraApp.Cache;
            Assert.Same(cache, TelraraApp.Cache);
            Guid kept = Guid.NewGuid(), derived = Guid.NewGuid(), dead = Guid.NewGuid(), other = Guid.NewGuid();
            var keptEntry = new Entry();
            var derivedEntry = new DerivedEntry();
            var otherEntry = "other";

            int created = 0;
            // The factory runs only on a miss; the second call finds kept and ignores its factory
            // and extra argument, so created stays 1.
            Assert.Same(keptEntry, cache.GetObject(kept, () => { created++; return keptEntry; }));
            Assert.Same(keptEntry, cache.GetObject(kept, () => { created++; return new Entry(); }, new object()));
            Assert.Equal(1, created);
            cache.AddObject(derived, derivedEntry);
            cache.AddObject(other, otherEntry);
            Assert.Same(derivedEntry, cache.Find<DerivedEntry>(e => true));

            AddOnOtherThread(cache, dead);
            // Collect, wait for finalizers, collect again, so the entry that only the finished
            // thread referenced can be reclaimed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // A dead entry still counts until CleanUp runs; Contains doesn't prune it.
            Assert.True(cache.Contains(dead));
            cache.CleanUp();
            Assert.False(cache.Contains(dead));
            Assert.True(cache.Contains(kept));

            // Only the exact type goes.
            cache.RemoveType(typeof(Entry));
            Assert.False(cache.Contains(kept));
            Assert.True(cache.Contains(derived));
            // A hit returns the stored string; the factory, which would give null, isn't used.
            Assert.Same(otherEntry, cache.GetObject<string>(other, () => null));
            cache.RemoveObject(derived);
            Assert.False(cache.Contains(derived));
            // Keeps derivedEntry alive to here, so its removal above comes from RemoveObject, not
            // from a collection.
            GC.KeepAlive(derivedEntry);
        }

        [Fact]
        public void TelraraThreadPool_RunsQueuedWorkUntilIdle()
        {
            TelraraThreadPool pool = TelraraApp.GetThreadPool("UtilitiesTest");
            Assert.Same(pool, TelraraApp.GetThreadPool("UtilitiesTest"));
            int done = 0;
            string culture = null;
            for (int i = 0; i < 40; i++)
                pool.QueueUserWorkItem(s => { Thread.Sleep(5); Interlocked.Add(ref done, (int)s); culture = Thread.CurrentThread.CurrentCulture.Name; }, 1);
            // A throwing item doesn't stop the pool: it still becomes idle with all 40 added.
            pool.QueueUserWorkItem(s => { throw new InvalidOperationException("traced only"); });

            var watch = Stopwatch.StartNew();
            while (!TelraraThreadPool.IsIdle(pool) && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
            Assert.True(pool.IsIdle());
            Assert.Equal(40, done);
            Assert.Equal(TelraraApp.TelraraCulture.Name, culture);
        }
    }
}
