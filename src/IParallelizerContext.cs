/*
 * Declares running single tasks or one task per index, then waiting.
 */
using System;

namespace Timberborn.Multithreading
{
  public interface IParallelizerContext
  {
    void Run(Action task);

    void RunFor(int fromInclusive, int toExclusive, Action<int> task);

    void Wait();
  }
}
