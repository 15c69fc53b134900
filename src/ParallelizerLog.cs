/*
 * Keeps a bounded history of tasks seen by one named thread, each stamped with a Stopwatch
 * timestamp, along with the exceptions recorded for it. GetLogs formats each entry through the
 * task's own Log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Timberborn.Multithreading
{
  public class ParallelizerLog
  {
    private readonly int _maxLogs;
    private readonly Queue<TaskLog> _logs = new Queue<TaskLog>();
    private readonly List<Exception> _exceptions = new List<Exception>();

    public string ThreadName { get; }

    public ParallelizerLog(string threadName, int maxLogs)
    {
      ThreadName = threadName;
      _maxLogs = maxLogs;
    }

    public IEnumerable<string> GetLogs(IFormatProvider format)
    {
      foreach (TaskLog log in _logs)
        yield return $"{log.Ticks.ToString("N", format)} - {log.ParallelizerTask.Log(format)}";
    }

    public void AddException(Exception exception) => _exceptions.Add(exception);

    /// <summary>
    /// Matches with the exception's Equals, not by exception type.
    /// </summary>
    public bool HasThrownException(Exception exception) => _exceptions.Contains(exception);

    internal void Add(ParallelizerTask parallelizerTask)
    {
      // Drops the oldest entry first, so with maxLogs 3 a fourth Add leaves entries two to four.
      if (_logs.Count >= _maxLogs)
        _logs.Dequeue();
      _logs.Enqueue(new TaskLog(parallelizerTask, Stopwatch.GetTimestamp()));
    }

    private readonly struct TaskLog
    {
      public ParallelizerTask ParallelizerTask { get; }

      public long Ticks { get; }

      public TaskLog(ParallelizerTask parallelizerTask, long ticks)
      {
        ParallelizerTask = parallelizerTask;
        Ticks = ticks;
      }
    }
  }
}
