/*
 * Tracks work handed to a shared Parallelizer. Each scheduled task raises a pending counter and
 * each executed task lowers it, and Wait hands that counter to the Parallelizer's WaitUntilZero.
 */
using System;
using System.Threading;

namespace Timberborn.Multithreading
{
  internal class ParallelizerContext : IParallelizerContext
  {
    private readonly Parallelizer _parallelizer;

    private int _pendingTasks;

    public ParallelizerContext(Parallelizer parallelizer) => _parallelizer = parallelizer;

    public void Run(Action task)
    {
      Interlocked.Increment(ref _pendingTasks);
      _parallelizer.Run(this, task);
    }

    public void RunFor(int fromInclusive, int toExclusive, Action<int> task)
    {
      // For 2 to 5 this queues three tasks with arguments 2, 3 and 4, and an empty range queues
      // none.
      for (int index = fromInclusive; index < toExclusive; ++index)
      {
        // Counting up before queuing means a task that finishes at once cannot take the count
        // below zero.
        Interlocked.Increment(ref _pendingTasks);
        _parallelizer.RunFor(this, task, index);
      }
    }

    public void Wait() => _parallelizer.WaitUntilZero(ref _pendingTasks);

    internal void DecrementPendingTasks() => Interlocked.Decrement(ref _pendingTasks);
  }
}
