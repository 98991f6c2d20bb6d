// Stand-in for WPF's System.Windows.Threading.Dispatcher (WindowsBase), which under Mono throws
// NotImplementedException for Invoke/BeginInvoke and runs nothing under a WinForms message loop.
// This one runs delegates on the thread that created it: queued work is drained by that thread's
// WinForms message loop (through a hidden control made on that thread) when the loop runs, or by
// DoEvents() called on that thread when none runs (tests).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace System.Windows.Threading
{
  public sealed class Dispatcher
  {
    [ThreadStatic] static Dispatcher current;
    readonly Queue<Action> queue = new Queue<Action>();
    readonly Thread thread;
    readonly Control marshal;   // its messages are handled by the creating thread's message loop

    Dispatcher()
    {
      thread = Thread.CurrentThread;
      try { marshal = new Control(); marshal.CreateControl(); if (marshal.Handle == IntPtr.Zero) marshal = null; }
      catch (Exception) { marshal = null; }   // no display: DoEvents only
    }

    /// <summary>The dispatcher of the calling thread, created on first use.</summary>
    public static Dispatcher CurrentDispatcher { get { return current ?? (current = new Dispatcher()); } }

    /// <summary>Whether the calling thread is the dispatcher's thread.</summary>
    bool CheckAccess() { return thread == Thread.CurrentThread; }

    /// <summary>Queues method(args) to run later on the dispatcher's thread.</summary>
    public void BeginInvoke(Delegate method, params object[] args) { Post(() => Call(method, args)); }

    /// <summary>Runs method(args) on the dispatcher's thread (inline when called there) and returns its result.</summary>
    public object Invoke(Delegate method, params object[] args)
    {
      if (CheckAccess()) return Call(method, args);
      object result = null; Exception error = null;
      using (var done = new ManualResetEvent(false))
      {
        Post(() => { try { result = Call(method, args); } catch (Exception e) { error = e; } finally { done.Set(); } });
        done.WaitOne();
      }
      if (error != null) throw error;
      return result;
    }

    static object Call(Delegate method, object[] args)
    {
      try { return method.DynamicInvoke(args); }
      catch (TargetInvocationException e) { throw e.InnerException; }
    }

    void Post(Action work)
    {
      lock (queue) { queue.Enqueue(work); Monitor.PulseAll(queue); }
      if (marshal != null)
        try { marshal.BeginInvoke((Action)(() => { if (CheckAccess()) DoEvents(); })); }
        catch (Exception) { }   // the control is gone: DoEvents still drains the queue
    }

    /// <summary>
    /// Test/host hook, on the dispatcher's thread: runs the queued work; when none is queued, first
    /// waits up to waitMilliseconds for some. Returns how many were run.
    /// </summary>
    public int DoEvents(int waitMilliseconds = 0)
    {
      if (!CheckAccess()) throw new InvalidOperationException("DoEvents belongs to the dispatcher's thread");
      int n = 0;
      lock (queue) if (queue.Count == 0 && waitMilliseconds > 0) Monitor.Wait(queue, waitMilliseconds);
      while (true)
      {
        Action work;
        lock (queue) { if (queue.Count == 0) return n; work = queue.Dequeue(); }
        work(); n++;
      }
    }
  }
}
