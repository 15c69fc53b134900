/*
 * Squares the integer arguments on three worker threads, sums them in a further task, and prints
 * the results and each worker's recent task log. It then shows a task's exception reaching Wait
 * and finds the worker that ran it.
 */
using System;
using System.Globalization;
using System.Linq;
using Timberborn.Multithreading;

namespace Multithreading.Example
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      int[] numbers = args.Select(int.Parse).ToArray();
      long[] squares = new long[numbers.Length];
      long sum = 0;
      Parallelizer parallelizer = new Parallelizer(3, 4);
      IParallelizerContext context = parallelizer.CreateContext();
      // The cast to long before multiplying avoids int overflow: for the argument 50000, the
      // square 2500000000 exceeds int.MaxValue.
      context.RunFor(0, numbers.Length, index => squares[index] = (long) numbers[index] * numbers[index]);
      context.Wait();
      // Summing only after the first Wait ensures that every square is written, so the sum never
      // reads unfilled zeros.
      context.Run(() => sum = squares.Sum());
      context.Wait();
      Console.WriteLine($"Squares: {string.Join(" ", squares)}, sum: {sum}");
      foreach (ParallelizerLog log in parallelizer.Logs)
      {
        Console.WriteLine(log.ThreadName);
        foreach (string line in log.GetLogs(CultureInfo.InvariantCulture))
          Console.WriteLine($"  {line}");
      }
      context.Run(() => throw new InvalidOperationException("A failing task"));
      try
      {
        context.Wait();
      }
      catch (InvalidOperationException exception)
      {
        string threadName = parallelizer.Logs.Single(log => log.HasThrownException(exception)).ThreadName;
        Console.WriteLine($"{exception.Message} threw on {threadName}");
      }
    }
  }
}
