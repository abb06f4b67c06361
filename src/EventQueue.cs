/*
 * Runs actions in order, letting an action hold the queue until a signal delegate fires. Each
 * task's continueEvent is that signal, fired by whoever holds the returned task; while the task
 * waits in line, firing it only sets clamped, and once the task is current, firing it calls
 * ContinueQueue to start the next task. Tasks with no signal, or signalled early, run and hand on
 * at once.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventQueue : MonoBehaviour
{
    private readonly Queue<EventWithCallback> queue = new();
    private EventWithCallback? currentTask;
    
    public int Count => queue.Count;
    public EventWithCallback AddToQueue(Action performAction, Action? continueEvent = null)
    {
        EventWithCallback task = new()
        {
            performAction = performAction,
            continueEvent = continueEvent
        };
        if (continueEvent != null)
        {
            task.continueEvent += task.Clamp;
        }
        
        queue.Enqueue(task);

        if (currentTask == null)
        {
            ContinueQueue();
        }

        return task;
    }

    private void ContinueQueue()
    {
        Debug.Log($"Continuing event queue on {name}");
        // Unhooking the finished task keeps a second firing of its signal from advancing the queue
        // again.
        if (currentTask?.continueEvent != null)
        {
            currentTask.continueEvent -= ContinueQueue;
        }

        if (queue.Count == 0)
        {
            currentTask = null;
            return;
        }

        currentTask = queue.Dequeue();
        if (currentTask.continueEvent != null)
        {
            currentTask.continueEvent -= currentTask.Clamp;
        }

        if (currentTask.continueEvent != null && !currentTask.clamped)
        {
            currentTask.continueEvent += ContinueQueue;
            Debug.Log($"Adding continue action {currentTask.continueEvent.GetInvocationList().Select(d => d.Method.Name).FormatAsString()} to criterion for action {currentTask.performAction.Method.Name}");
            currentTask.performAction?.Invoke();
        }
        else
        {
            currentTask.performAction?.Invoke();
            // A run of such tasks drains recursively within this one call.
            ContinueQueue();
        }
    }
}
