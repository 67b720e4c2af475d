/*
 * Runs queued callbacks on worker threads that are started on demand and leave on their own after
 * a run of idle polls or a fixed number of loop turns. Callers enqueue under lock(this). A worker
 * starts when none is live or when the backlog passes a per-thread threshold, and a full queue
 * makes the caller run the job itself. _runningThreadCount tracks live workers, and _runningJobs
 * tracks workers that are not idling. IsIdle combines both counts with the queue length.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;

namespace Veldetor.Core {
  public class TelraraThreadPool {
    /// <summary>
    /// Caps loop turns per worker, counting idle polls as well as jobs, so each thread retires
    /// after at most 16384 turns.
    /// </summary>
    private const int JOBS_PER_WORKER = 1024 * 16;

    private class Job {
      public WaitCallback work;
      public object state;

      public Job(WaitCallback job, object state) {
        work = job;
        this.state = state;
      }
    }

    private string _poolName;
    private Queue _jobQueue;
    private ArrayList _threads;
    private int _maxThreads;
    private int _runningThreadCount;
    private int _runningJobs;
    private int _threadThreshold;
    private int _maxPause;
    private int _minPause;
    private int _maxQueueSize;

    private int _threadSeq;

    internal TelraraThreadPool(string poolName) {
      _poolName=poolName;
      _jobQueue = new Queue();
      _threads = new ArrayList();
      _maxThreads = 5; // 5 concurrent threads
      _runningThreadCount = 0;
      _runningJobs = 0;
      _threadThreshold = 5; // start threads for 5 queued jobs
      _maxPause = 1000;
      _minPause = 50;
      _maxQueueSize = 1500;
    }

    public int MaxThreads {
      get { return _maxThreads; }
      set {
        if (value < 1) {
          throw new ArgumentOutOfRangeException();
        }
        _maxThreads = value;
      }
    }

    public int WorkItemsQueued {
      get {
        // Reading the count also revives processing: if jobs are waiting but no worker is alive,
        // one is started.
        if (_jobQueue.Count > 0 && _runningThreadCount == 0) {
          StartNewThread();
        }
        return _jobQueue.Count;
      }
    }

    /// <summary>
    /// Use for WaitForIdle scenarios
    /// </summary>
    public static bool IsIdle(params TelraraThreadPool[] pools) {
      foreach (TelraraThreadPool atp in pools) {
        if (!atp.IsIdle()) return false;
      }
      return true;
    }

    /// <summary>
    /// Use for WaitForIdle scenarios
    /// </summary>
    public bool IsIdle() {

      if (WorkItemsQueued > 0) {
        return false;
      } else {
        // make sure that _runningJobs is never initialized to a negative or larger than number of running threads
        if (_runningJobs > _runningThreadCount || _runningJobs < 0)
          _runningJobs = _runningThreadCount;
        if (_runningJobs > 0) {
          return false;
        } else {
          return true;
        }
      }
    }

    public void QueueUserWorkItem(WaitCallback job, object state) {

      // At 1500 or more queued jobs, the caller's thread runs the job synchronously instead of
      // queuing it, and any exception is logged.
      if (WorkItemsQueued >= _maxQueueSize) {
        // queue full -> process directly
        try {
          job.Method.Invoke(job.Target, new object[] { state });
        }
        catch (Exception ex) {
          Trace.WriteLine("Error while executing async task", "ERROR");
          Trace.WriteLine(ex.ToString(), "ERROR");
        }
        return;
      }

      lock (this) {
        _jobQueue.Enqueue(new Job(job, state));
      }
      // With the default threshold of 5 and one worker running, a second worker starts when the
      // queue holds 10 jobs; a third starts at 15, up to MaxThreads.
      if (_runningThreadCount == 0 || (_runningThreadCount < _maxThreads && (_jobQueue.Count >= _threadThreshold * (_runningThreadCount + 1)))) {
        StartNewThread();
      }
    }

    private void StartNewThread() {
      Thread t;
      lock (this) {
        t = new Thread(new ThreadStart(ThreadMainLoop));
        _threads.Add(t);
        t.Name = _poolName +_threadSeq++;
        // Counted before Start, so a concurrent check already sees the new worker before it runs.
        Interlocked.Increment(ref _runningThreadCount);
        t.Start();
      }
    }

    public void Stop() {
      lock (this) {
        // Pending jobs are dropped by swapping in an empty queue.
        _jobQueue = new Queue();
        foreach (Thread t in _threads) {
          t.Abort();
        }
      }
    }

    public void QueueUserWorkItem(WaitCallback job) {
      QueueUserWorkItem(job, null);
    }

    private void ThreadMainLoop() {
      int jobsRun = 0;
      try {
        TelraraApp.SyncCulture();
        int idleTime = 0;
        // The worker starts out counted as busy. It is uncounted on its first empty poll and
        // counted again when it picks up a job after idling.
        Interlocked.Increment(ref _runningJobs);
        do {
          Job job = null;
          lock (this) {
            if (_jobQueue.Count > 0) {
              job = _jobQueue.Dequeue() as Job;
            }
          }
          if (job != null) {
            try {
              if (idleTime > 0) {
                Interlocked.Increment(ref _runningJobs);
              }
              job.work.Method.Invoke(job.work.Target, new object[] { job.state });
            }
            catch (Exception ex) {
              Trace.WriteLine("Error while executing async task", "ERROR");
              Trace.WriteLine(ex.ToString(), "ERROR");
            }
            finally {
              idleTime = 0;
            }
          } else {
            if (idleTime == 0) {
              Interlocked.Decrement(ref _runningJobs);
            }
            // Back-off grows by 50 ms per empty poll. With several workers the sleep grows with
            // it, but a lone worker keeps polling every 50 ms.
            idleTime += _minPause;
            if (_runningThreadCount > 1) {
              Thread.Sleep(idleTime);
            } else {
              Thread.Sleep(_minPause);
            }
          }
          jobsRun++;
        } while (jobsRun < JOBS_PER_WORKER && idleTime <= _maxPause);
      } finally {
        // Runs even when Stop aborts the thread, so the thread count and list stay in step. A job
        // queued while the last worker was leaving gets a new worker.
        Interlocked.Decrement(ref _runningThreadCount);
        lock (this) {
          _threads.Remove(Thread.CurrentThread);
          if (_runningThreadCount == 0 && _jobQueue.Count > 0) StartNewThread();
        }
      }
    }

  }
}
