/*
 * Queues actions from any thread and runs them wherever Update is called, in enqueue order.
 * ConcurrentQueue lets producers enqueue while Update drains the queue.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using UnityEngine;

public static class MTDispatcher
{
    private static ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    public static void Dispatch(Action action)
    {
        queue.Enqueue(action);
    }

    public static void Update()
    {
        if (queue.Count == 0)
        {
            return;
        }

        // Actions enqueued while the queue drains also run in this same call, and null entries are
        // skipped.
        while (queue.TryDequeue(out Action toRun))
        {
            toRun?.Invoke();
        }
    }
}
