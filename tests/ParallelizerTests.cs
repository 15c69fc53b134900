/*
 * Exercises the parallelizer with xUnit through its context API. Each queued task runs once on a
 * worker before Wait returns, and RunFor covers an end-exclusive index range. Wait ignores other
 * contexts' tasks, logs name each worker and keep its latest tasks, and a throwing task's
 * exception reaches Wait and one log.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Timberborn.Multithreading;
using Xunit;

namespace Multithreading.Tests
{
  public class ParallelizerTests
  {
    [Fact]
    public void RunExecutesEachTaskOnceOnAWorkerBeforeWaitReturns()
    {
      IParallelizerContext context = new Parallelizer(2, 10).CreateContext();
      ConcurrentBag<int> threadIds = new ConcurrentBag<int>();
      for (int index = 0; index < 100; ++index)
        context.Run(() => threadIds.Add(Environment.CurrentManagedThreadId));
      context.Wait();
      Assert.Equal(100, threadIds.Count);
      // The test thread's id is absent from the bag, so every task ran on one of the two workers
      // rather than on the thread calling Wait.
      Assert.DoesNotContain(Environment.CurrentManagedThreadId, threadIds);
    }

    [Fact]
    public void RunForExecutesEachIndexOfTheRangeOnceAndNothingForAnEmptyOrReversedRange()
    {
      IParallelizerContext context = new Parallelizer(2, 10).CreateContext();
      int[] counts = new int[10];
      context.RunFor(2, 8, index => Interlocked.Increment(ref counts[index]));
      context.RunFor(5, 5, index => Interlocked.Increment(ref counts[index]));
      context.RunFor(8, 2, index => Interlocked.Increment(ref counts[index]));
      context.Wait();
      // The range 2 to 8 counts indexes 2 through 7, so the end bound is exclusive; the equal and
      // reversed ranges count nothing.
      Assert.Equal(new[] { 0, 0, 1, 1, 1, 1, 1, 1, 0, 0 }, counts);
    }

    [Fact]
    public void WaitDoesNotWaitForAnotherContextsTask()
    {
      Parallelizer parallelizer = new Parallelizer(2, 10);
      IParallelizerContext held = parallelizer.CreateContext();
      IParallelizerContext other = parallelizer.CreateContext();
      using ManualResetEventSlim gate = new ManualResetEventSlim();
      bool released = false;
      bool otherRan = false;
      // The timeout only ends the test if Wait wrongly blocks on the held task.
      held.Run(() => released = gate.Wait(TimeSpan.FromMinutes(1)));
      other.Run(() => otherRan = true);
      // This returns while the held task is still blocked on the gate, because the gate is only
      // set on the next line.
      other.Wait();
      gate.Set();
      held.Wait();
      Assert.True(otherRan);
      Assert.True(released);
    }

    [Fact]
    public void LogsNameEachWorkerAndKeepItsMostRecentTasks()
    {
      Assert.Equal(3, new Parallelizer(3, 1).Logs.Select(log => log.ThreadName).Distinct().Count());
      Parallelizer parallelizer = new Parallelizer(1, 2);
      IParallelizerContext context = parallelizer.CreateContext();
      // One worker with room for two entries runs LoopTask at indexes 0 and 1, then SingleTask.
      // Only the last two entries remain, so the entry for index 0 is gone.
      context.RunFor(0, 2, LoopTask);
      context.Run(SingleTask);
      context.Wait();
      Assert.Collection(parallelizer.Logs.Single().GetLogs(CultureInfo.InvariantCulture),
        line => Assert.Contains(".ParallelizerTests.LoopTask (1) (created at ", line),
        line => Assert.Contains(".ParallelizerTests.SingleTask (created at ", line));
    }

    [Fact]
    public void WaitThrowsTheExceptionOfAThrowingTaskAndOneLogRecordsIt()
    {
      Parallelizer parallelizer = new Parallelizer(2, 10);
      IParallelizerContext context = parallelizer.CreateContext();
      InvalidOperationException thrown = new InvalidOperationException();
      context.Run(() => throw thrown);
      // Assert.Same confirms that Wait rethrows the very exception object the task threw, not a
      // wrapper around it.
      Assert.Same(thrown, Assert.Throws<InvalidOperationException>(context.Wait));
      Assert.Single(parallelizer.Logs, log => log.HasThrownException(thrown));
    }

    private static void LoopTask(int index)
    {
    }

    private static void SingleTask()
    {
    }
  }
}
