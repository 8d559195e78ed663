using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Runs actions on the main thread. Any thread may queue an action; the Dispatcher component in the boot scene runs
/// the queued actions in its Update, in the order they were queued. Actions queued before that component has woken
/// wait in the queue for its first Update.
/// </summary>
public class Dispatcher : MonoBehaviour
{
    private static readonly ConcurrentQueue<Action> m_queue = new ConcurrentQueue<Action>();

    /// <summary>
    /// Queues the action for the next frame, also when called on the main thread.
    /// </summary>
    public static void RunOnMainThread(Action _action)
    {
        if (_action != null) m_queue.Enqueue(_action);
    }

    private void Update()
    {
        // Only the actions queued before this frame run now; one an action queues waits for the next frame.
        int count = m_queue.Count;
        for (int i = 0; i < count && m_queue.TryDequeue(out Action action); i++)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
