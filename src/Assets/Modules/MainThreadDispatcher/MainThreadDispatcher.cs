/*
 * Dispatch queues actions from any thread; Update runs them on Unity's main thread each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IMainThreadDispatcher
{
    void Dispatch(Action action);
}

public class MainThreadDispatcher : MonoBehaviour, IMainThreadDispatcher
{
    private readonly Queue<Action> _dispatchQueue = new();

    public void Dispatch(Action action)
    {
        lock (_dispatchQueue)
        {
            // Equal delegates already waiting are not queued twice.
            if (!_dispatchQueue.Contains(action))
            {
                _dispatchQueue.Enqueue(action);
            }
        }
    }
    
    private void Update()
    {
        if (_dispatchQueue.Count > 0)
        {
            lock (_dispatchQueue)
            {
                // Actions run under the lock, so one dispatching again runs in this same loop.
                while (_dispatchQueue.Count > 0)
                {
                    _dispatchQueue.Dequeue()?.Invoke();
                }
            }
        }
    }
}
