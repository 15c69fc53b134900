/*
 * Packs one unit of queued work: either a parameterless action or a loop action with its index,
 * plus the owning context and the time it was created. Execute runs whichever action is set and
 * then lowers the context's pending count. Log renders a readable name for ParallelizerLog.
 */
using System;
using System.Diagnostics;

namespace Timberborn.Multithreading
{
  internal readonly struct ParallelizerTask
  {
    private readonly ParallelizerContext _context;
    private readonly Action _singleTask;
    private readonly Action<int> _loopTask;
    private readonly int _loopArgument;
    private readonly long _creationTimestamp;

    public ParallelizerTask(ParallelizerContext context, Action singleTask)
    {
      _context = context;
      _singleTask = singleTask;
      _loopTask = null;
      _loopArgument = 0;
      _creationTimestamp = Stopwatch.GetTimestamp();
    }

    public ParallelizerTask(ParallelizerContext context, Action<int> loopTask, int loopArgument)
    {
      _context = context;
      _singleTask = null;
      _loopTask = loopTask;
      _loopArgument = loopArgument;
      _creationTimestamp = Stopwatch.GetTimestamp();
    }

    public void Execute()
    {
      // A non-null single action wins, otherwise the loop action must be set.
      if (_singleTask != null)
        _singleTask();
      else
        _loopTask(_loopArgument);
      // This is skipped if the action throws, so the context's count then stays raised.
      _context.DecrementPendingTasks();
    }

    public string Log(IFormatProvider format)
    {
      Type declaringType = _singleTask != null ? _singleTask.Method.DeclaringType : _loopTask.Method.DeclaringType;
      // A loop task named Step at index 4 shows as "Step (4)".
      string taskName = _singleTask != null ? _singleTask.Method.Name : $"{_loopTask.Method.Name} ({_loopArgument})";
      return $"{declaringType}.{taskName} (created at {_creationTimestamp.ToString("N", format)})";
    }
  }
}
