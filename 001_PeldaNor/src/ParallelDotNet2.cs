using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;

public class ParallelDotNet2
{
    /// <summary>
    /// Executes a for loop in which iterations may run in parallel.
    /// </summary>
    /// <param name="inclusiveLowerBound">The inclusive lower bound of the loop.</param>
    /// <param name="exclusiveUpperBound">The exclusive upper bound of the loop.</param>
    /// <param name="body">The method body to be invoked to test each value in the range. 
    /// Input is the current index being tested.
    /// </param>
    public static void For(int inclusiveLowerBound, int exclusiveUpperBound, Action<int> body)
    {
        // One work item per processor. remainingWorkItems counts the items still running, and the
        // last one to finish releases the wait below.
        int numThreads = Environment.ProcessorCount;

        int remainingWorkItems = numThreads;
        int nextIteration = inclusiveLowerBound;

        using (ManualResetEvent mre = new ManualResetEvent(false))
        {
            for (int p = 0; p < numThreads; p++)
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    int index;

                    // Each pass atomically claims the next block of 3 indices. Subtracting 3 gives
                    // the block's start, so with a lower bound of 0 the first claim gets 0..2 and
                    // the next gets 3..5. A worker stops once the start it claims reaches the
                    // upper bound.
                    while ((index = Interlocked.Add(ref nextIteration, 3) - 3) < exclusiveUpperBound)
                    {
                        int endExclusive = index + 3;
                        // The last block is cut short at the upper bound. With an upper bound of
                        // 10, the block starting at 9 runs only index 9.
                        if (endExclusive >= exclusiveUpperBound)
                            endExclusive = exclusiveUpperBound;

                        for (int i = index; i < endExclusive; i++)
                            body(i);
                    }

                    // An empty range still gets here: every worker decrements, so WaitOne always
                    // returns once all bodies have finished.
                    if (Interlocked.Decrement(ref remainingWorkItems) == 0)
                        mre.Set();
                });
            }

            // Wait for all threads to complete
            mre.WaitOne();

        } // Dispose ManualResetEvent
    }

    public static void ForEach<T>(IEnumerable<T> source, Action<T> body)
    {
        // Lists are split by index through For. Other sequences share one enumerator.
        IList<T> sourceList = source as IList<T>;
        if(sourceList != null)
        {
            For(0, sourceList.Count, delegate (int i)
            {
                body(sourceList[i]);
            });
            return;
        }

        ForEach_internal(source, body);
    }

    private static void ForEach_internal<T>(IEnumerable<T> source, Action<T> body)
    {
        int numThreads = Environment.ProcessorCount;

        int remainingWorkItems = numThreads;

        // Get enumerable enumerator:
        using (var enumerator = source.GetEnumerator())
        {
            using (ManualResetEvent mre = new ManualResetEvent(false))
            {
                for (int p = 0; p < numThreads; p++)
                {
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        while (true)
                        {
                            T local;
                            // MoveNext and Current are read under one lock so no item is taken
                            // twice. body runs outside the lock, so items are processed
                            // concurrently.
                            lock (enumerator)
                            {
                                if (!enumerator.MoveNext())
                                    break;
                                local = enumerator.Current;
                            }

                            body(local);
                        }

                        if (Interlocked.Decrement(ref remainingWorkItems) == 0)
                            mre.Set();
                    });
                }

                // Wait for all threads to complete
                mre.WaitOne();

            } // Dispose of "mre".

        } // Dispose of "enumerator".
    }
}
