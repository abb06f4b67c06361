/*
 * Runs queued actions one at a time, each holding the queue until its condition returns true. A
 * task's action runs as it is dequeued; from then on PollQueue, hooked to Ticker.onUpdate, checks
 * the condition each tick and, once it passes, runs the callback and starts the next task. The
 * poller stays hooked only while a task is current, and is unhooked when the queue drains or
 * Cancel runs.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActionQueue : MonoBehaviour
{
    private readonly Queue<ActionWithCallback> queue = new();

    public bool running => currentTask != null;

    private ActionWithCallback? currentTask;

    private bool paused;
    public bool debug;
    
    public ActionWithCallback AddToQueue(Action? actionToPerform, Func<bool>? conditionToContinue = null, Action? callback = null)
    {
        ActionWithCallback newTask = new()
        {
            performAction = actionToPerform,
            conditionMet = conditionToContinue,
            callbackOnComplete = callback
        };
        
        queue.Enqueue(newTask);

        // Only an idle queue is started here, so the poller is hooked once and later tasks just
        // wait in line.
        if (currentTask == null)
        {
            StartQueue();
            Ticker.onUpdate += PollQueue;
        }

        return newTask;
    }

    private void StartQueue()
    {
        currentTask = queue.Dequeue();
        currentTask.performAction?.Invoke();
    }

    private void PollQueue()
    {
        // A task without a condition finishes on the first tick after its action runs.
        if (currentTask!.conditionMet is { } condition && !condition.Invoke())
        {
            return;
        }

        currentTask.callbackOnComplete?.Invoke();

        if (queue.Count > 0)
        {
            StartQueue();
        }
        else
        {
            CompleteQueue();
        }
    }

    private void CompleteQueue()
    {
        currentTask = null;
        Ticker.onUpdate -= PollQueue;
    }

    private float waitTimer;

    public void Wait(float seconds)
    {
        // The timer is set when this wait starts, so a wait queued behind it does not cut it short.
        AddToQueue(() =>
        {
            waitTimer = seconds;
            Debug.Log($"Waiting for {seconds} seconds");
            Ticker.onUpdate += DoWait;
        },
        () => waitTimer <= 0);
        // Wait(2) sets the timer to 2 and DoWait subtracts deltaTime each tick; once it reaches
        // zero this entry unhooks DoWait.
        AddToQueue(() => Ticker.onUpdate -= DoWait);
    }

    void DoWait() => waitTimer -= Time.deltaTime;

    public void Cancel()
    {
        Ticker.onUpdate -= DoWait;
        // The current task's callback and every queued task are dropped without running.
        CompleteQueue();
        queue.Clear();
    }
}

public class ActionWithCallback
{
    public Action? performAction;
    public Func<bool>? conditionMet;
    public Action? callbackOnComplete;
}
