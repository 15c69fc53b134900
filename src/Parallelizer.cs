using System;
using System.Collections.Generic;
using System.Threading;

namespace Timberborn.Multithreading
{
  public class Parallelizer
  {
    // One monitor guards the queue and the thrown exception; it is pulsed when a task is queued
    // and when one ends, so both idle workers and waiters wake.
    private readonly Queue<ParallelizerTask> _tasks = new Queue<ParallelizerTask>();
    private readonly List<ParallelizerLog> _logs = new List<ParallelizerLog>();
    private Exception _thrownException;

    public IEnumerable<ParallelizerLog> Logs => _logs;

    public Parallelizer(int threadCount, int maxLogs)
    {
      for (int index = 0; index < threadCount; ++index)
      {
        ParallelizerLog log = new ParallelizerLog($"Parallelizer {index}", maxLogs);
        _logs.Add(log);
        new Thread(() => Work(log)) { Name = log.ThreadName, IsBackground = true }.Start();
      }
    }

    public IParallelizerContext CreateContext() => new ParallelizerContext(this);

    internal void Run(ParallelizerContext context, Action task) => Enqueue(new ParallelizerTask(context, task));

    internal void RunFor(ParallelizerContext context, Action<int> task, int index) => Enqueue(new ParallelizerTask(context, task, index));

    internal void WaitUntilZero(ref int pendingTasks)
    {
      lock (_tasks)
      {
        // A task that threw never lowers the count, so its exception is thrown here instead.
        while (Volatile.Read(ref pendingTasks) > 0)
        {
          if (_thrownException != null)
            throw _thrownException;
          Monitor.Wait(_tasks);
        }
      }
    }

    private void Enqueue(ParallelizerTask task)
    {
      lock (_tasks)
      {
        _tasks.Enqueue(task);
        Monitor.PulseAll(_tasks);
      }
    }

    private void Work(ParallelizerLog log)
    {
      while (true)
      {
        ParallelizerTask task;
        lock (_tasks)
        {
          while (_tasks.Count == 0)
            Monitor.Wait(_tasks);
          task = _tasks.Dequeue();
          log.Add(task);
        }
        try
        {
          task.Execute();
        }
        catch (Exception exception)
        {
          lock (_tasks)
          {
            log.AddException(exception);
            _thrownException = exception;
          }
        }
        lock (_tasks)
          Monitor.PulseAll(_tasks);
      }
    }
  }
}
