/*
 * Keeps objects by Guid behind weak references, so an entry stays only while something else still
 * holds its object and the garbage collector stays free to reclaim it. A single ReaderWriterLock
 * guards the dictionary: lookups share the reader lock and upgrade to the writer lock only to drop
 * an entry whose object is gone, while adds and removals write. A thread pool timer prunes dead
 * entries every fifteen minutes, giving up at once whenever the lock is busy, and CleanUp does the
 * same pruning on demand. Hit, miss, add and removal counts feed the public statistics properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace Veldetor.Core
{
    public sealed class ObjectCache
    {
        private Dictionary<Guid, WeakReference> _cache;
        /// <summary>
        /// Hits and misses change under the shared reader lock, where many threads can run at once,
        /// so they are updated with Interlocked; adds and removals change under the writer lock.
        /// </summary>
        private int _cacheHits, _cacheMisses, _cacheRemovals, _cacheAdds;
        private Timer _cleanupTimer;
        private const int CLEANUP_INTERVAL = 15 * 60 * 1000; // 15 minutes
        private bool _cleanupBusy = false;
        /// <summary>
        /// Entries removed by the timer since the dictionary was last rebuilt; once it passes ten
        /// times the entry count the dictionary is copied to shed its unused space.
        /// </summary>
        private int _cleanupCount = 0;

        private System.Threading.ReaderWriterLock _lock;
        private const int INFINITE = -1;

        [DebuggerStepThrough]
        internal ObjectCache()
        {
            _cache = new Dictionary<Guid, WeakReference>();
            _lock = new System.Threading.ReaderWriterLock();

            // The first run is fifteen minutes after construction and then every fifteen minutes;
            // the timer is kept in a field so it stays referenced.
            _cleanupTimer = new Timer(new TimerCallback(TimedCleanup),
                null, CLEANUP_INTERVAL, CLEANUP_INTERVAL);
        }

        [DebuggerStepThrough]
        public bool Contains(Guid id)
        {
            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);

            try
            {
                return _cache.ContainsKey(id);
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }
        [Obsolete]
        public object GetObject(Guid id)
        {
            return GetObjectCore(id);
        }

        /// <summary>
        /// Returns the live object or null. ReaderWriterLock lets a thread take the reader lock
        /// again while it holds it, which AddObject relies on when it calls this method under its
        /// own reader lock.
        /// </summary>
        object GetObjectCore(Guid id)
        {
            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);

            try
            {
                WeakReference wr;
                if (_cache.TryGetValue(id, out wr) == false)
                {
                    Interlocked.Increment(ref _cacheMisses);
                    return null;
                }
                object target = wr.Target;
                if (target == null)
                {
                    // Upgrading may release the reader lock while waiting, so another thread can
                    // remove the dead entry meanwhile; the lookup counts as a miss only when this
                    // thread removes it.
                    LockCookie lc = _lock.UpgradeToWriterLock(System.Threading.Timeout.Infinite);
                    try
                    {
                        // we have to recheck because of the lock switch
                        if (_cache.ContainsKey(id))
                        {
                            Interlocked.Increment(ref _cacheMisses);
                            _cache.Remove(id);
                        }
                    }
                    finally
                    {
                        // Downgrading restores the reader lock that the outer finally releases.
                        _lock.DowngradeFromWriterLock(ref lc);
                    }
                    return null;
                }

                Interlocked.Increment(ref _cacheHits);
                return target;
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Double-checked creation: a first lookup without the monitor, then a second under
        /// lockObj, so callers sharing the same lockObj run create at most once for a missing id. A
        /// cached object of another type reads as null here and is replaced by the new one.
        /// </summary>
        public T GetObject<T>(Guid id, Func<T> create, object lockObj)
            where T : class
        {
            var obj = GetObjectCore(id) as T;
            if (obj != null)
                return obj;

            lock (lockObj)
            {
                var obj2 = GetObjectCore(id) as T;
                if (obj2 != null)
                    return obj2;

                obj2 = create();
                AddObject(id, obj2);

                return obj2;
            }
        }

        /// <summary>
        /// Returns the first live object of type T that passes the filter, in the dictionary's
        /// enumeration order, or null. The filter runs while the reader lock is held and the
        /// dictionary is being enumerated, so it must not add or remove entries.
        /// </summary>
        public T Find<T>(Func<T, bool> filter)
            where T : class
        {

            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);

            try
            {
                foreach (var wr in _cache.Values)
                {
                    if (wr.IsAlive)
                    {
                        // The object can be collected between IsAlive and Target, which the null
                        // check covers.
                        var t = wr.Target as T;

                        if (t != null && filter(t))
                            return t;
                    }
                }
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }

            return null;
        }

        // Without locking, because it is per session instance
        public T GetObject<T>(Guid id, Func<T> create)
            where T : class
        {
            // As in the locked overload, an object of another type counts as absent and is
            // replaced.
            var obj = GetObjectCore(id) as T;
            if (obj != null)
                return obj;

            obj = create();
            AddObject(id, obj);

            return obj;
        }

        void TimedCleanup(object value)
        {
            // Ticks can overlap when a pass outlasts the interval; the busy flag, set under a lock
            // on the timer, lets only one pass run and makes later ticks return.
            if (_cleanupBusy)
                return;

            lock (_cleanupTimer)
            {
                if (_cleanupBusy)
                    return;

                _cleanupBusy = true;
            }

            int cleaned = 0;

            DateTime now = DateTime.Now;

            try
            {
                try
                {
                    // A zero timeout throws ApplicationException when the lock is not free at
                    // once; the pass is then abandoned and the finally clears the busy flag for
                    // the next tick.
                    _lock.AcquireReaderLock(0);
                }
                catch (ApplicationException)
                {
                    return;
                }

                Guid[] keys;

                try
                {
                    keys = new Guid[_cache.Count];
                    // Keys are copied so the lock can be taken and released per entry instead of
                    // for the whole scan, keeping readers and writers waiting only briefly.
                    _cache.Keys.CopyTo(keys, 0);
                }
                finally
                {
                    _lock.ReleaseReaderLock();
                }

                for (int i = 0; i < keys.Length; i++)
                {
                    try
                    {
                        _lock.AcquireReaderLock(0);
                    }
                    catch (ApplicationException)
                    {
                        return;
                    }

                    WeakReference wr;
                    try
                    {
                        _cache.TryGetValue(keys[i], out wr);
                    }
                    finally
                    {
                        _lock.ReleaseReaderLock();
                    }

                    if (wr != null && wr.Target == null)
                    {
                        try
                        {
                            _lock.AcquireWriterLock(0);
                        }
                        catch (ApplicationException)
                        {
                            return;
                        }
                        try
                        {
                            // The entry is looked up again under the writer lock, because AddObject
                            // may have replaced it, or a removal taken it, since the read.
                            if (_cache.TryGetValue(keys[i], out wr) && wr.Target == null)
                            {
                                _cache.Remove(keys[i]);
                                cleaned++;
                                // Timer removals add to _cleanupCount only, not to the
                                // CacheRemovals statistic.
                                _cleanupCount++;
                            }
                        }
                        finally
                        {
                            _lock.ReleaseWriterLock();
                        }
                    }

                } // end for


                // A Dictionary does not shrink after removals, so it is copied into a fresh one.
                // For example, with 5 entries left, 51 removals since the last copy exceed 50 and
                // trigger a rebuild, after which the count restarts at zero.
                if (_cleanupCount > _cache.Count * 10)
                {
                    try
                    {
                        _lock.AcquireWriterLock(0);
                    }
                    catch (ApplicationException)
                    {
                        return;
                    }

                    try
                    {
                        _cache = new Dictionary<Guid, WeakReference>(_cache);
                        _cleanupCount = 0;
                    }
                    finally
                    {
                        _lock.ReleaseWriterLock();
                    }
                }
            }

            finally
            {
                _cleanupBusy = false;
            }
        }

        [DebuggerStepThrough]
        public void CleanUp()
        {
            _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);

            try
            {
                var tempcache = new Dictionary<Guid, WeakReference>(_cache.Count / 2);

                foreach (var kv in _cache.Where(kv => kv.Value.IsAlive))
                {
                    tempcache.Add(kv.Key, kv.Value);
                }

                _cacheRemovals += (_cache.Count - tempcache.Count);

                _cache = tempcache;
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        [DebuggerStepThrough]
        public void Clear()
        {
            _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);

            try
            {
                _cache = new Dictionary<Guid, WeakReference>();
                _cacheAdds = 0;
                _cacheHits = 0;
                _cacheMisses = 0;
                _cacheRemovals = 0;
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        public void AddObject(Guid id, object o)
        {
            _lock.AcquireReaderLock(System.Threading.Timeout.Infinite);

            try
            {
                // Adding the object already cached under the id is a no-op and is not counted;
                // adding null for a missing or dead id is also a no-op, since the lookup then
                // returns null too.
                if (o == GetObjectCore(id))
                    return;

                WeakReference new_wr = new WeakReference(o);

                // Upgrading may let other writers run first; the entry is then overwritten
                // whatever it holds by now.
                LockCookie lc = _lock.UpgradeToWriterLock(System.Threading.Timeout.Infinite);
                try
                {
                    _cache[id] = new_wr;
                    _cacheAdds++;
                }
                finally
                {
                    _lock.DowngradeFromWriterLock(ref lc);
                }
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        [DebuggerStepThrough]
        public void RemoveObject(Guid id)
        {
            _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);

            try
            {
                _cache.Remove(id);
                _cacheRemovals++;
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Removes entries whose object has exactly this runtime type, keeping subclasses, together
        /// with any dead entries. Keys are copied first because the dictionary cannot be changed
        /// while its key collection is being enumerated.
        /// </summary>
        public void RemoveType(Type type)
        {
            _lock.AcquireWriterLock(System.Threading.Timeout.Infinite);

            try
            {
                Guid[] keys = new Guid[_cache.Count];
                _cache.Keys.CopyTo(keys, 0);

                foreach (Guid id in keys)
                {
                    WeakReference wr = _cache[id];
                    if (wr != null)
                    {
                        object target = wr.Target;
                        if (target == null)
                        {
                            _cache.Remove(id);
                            _cacheRemovals++;
                        }
                        else if (target.GetType() == type)
                        {
                            _cache.Remove(id);
                            _cacheRemovals++;
                        }
                    }

                }
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        public int CacheAdds
        {
            [DebuggerStepThrough]
            get
            {
                return _cacheAdds;
            }
        }

        public int CacheHits
        {
            [DebuggerStepThrough]
            get
            {
                return _cacheHits;
            }
        }

        public int CacheMisses
        {
            [DebuggerStepThrough]
            get
            {
                return _cacheMisses;
            }
        }

        public int CacheRemovals
        {
            [DebuggerStepThrough]
            get
            {
                return _cacheRemovals;
            }
        }

        public int CacheSize
        {
            [DebuggerStepThrough]
            get
            {
                // Includes dead entries until a lookup, cleanup or removal drops them.
                return _cache.Count;
            }
        }
    }


}
