/*
 * Covers ActionQueue, EventQueue, Event observers and Tween. The shared log records the order in
 * which queued actions, callbacks and observers run. Most checks compare that order after a frame,
 * a run of seconds or a direct call.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class QueueTests : SceneTest
{
    readonly List<string> log = new();

    /// <summary>
    /// Adds T to a new child of the scene root named after the type.
    /// </summary>
    T Add<T>() where T : Component => GameScene.Add<T>(GameScene.Child(scene.root, typeof(T).Name));

    [Fact]
    public void ActionQueueRunsActionsInTurnAsConditionsAreMetAndCancelClearsIt()
    {
        var queue = Add<ActionQueue>();
        bool ready = false;
        // Item a runs on the next frame and then waits for its condition. Once ready is true, its
        // completion callback runs and b follows in the same frame.
        queue.AddToQueue(() => log.Add("a"), () => ready, () => log.Add("a done"));
        queue.AddToQueue(() => log.Add("b"));
        Engine.Step();
        Assert.Equal(new[] { "a" }, log);
        ready = true;
        Engine.Step();
        Assert.Equal(new[] { "a", "a done", "b" }, log);
        // c's condition never holds, so the queue stays running. Cancel drops c and the pending d,
        // which leaves four entries: a, a done, b and c.
        queue.AddToQueue(() => log.Add("c"), () => false);
        Engine.Step();
        Assert.True(queue.running);
        queue.AddToQueue(() => log.Add("d"));
        queue.Cancel();
        Engine.Run(0.5f);
        Assert.False(queue.running);
        Assert.Equal(4, log.Count);
    }

    // Guards past faults: a second queued Wait reset the timer of the first, and a cancelled
    // Wait kept counting down beside the next one.
    [Fact]
    public void TwoQueuedWaitsOfOneSecondTakeTwoSecondsAfterACancelledWait()
    {
        var queue = Add<ActionQueue>();
        // A five-second wait is started and cancelled. Then two one-second waits and a marker are
        // queued, and the marker should run about two seconds later; 1.95 to 2.15 allows for frame
        // slack.
        queue.Wait(5);
        Engine.Step();
        queue.Cancel();
        float start = Time.time, end = 0;
        queue.Wait(1);
        queue.Wait(1);
        queue.AddToQueue(() => end = Time.time);
        Engine.Run(3);
        Assert.InRange(end - start, 1.95f, 2.15f);
    }

    // Guards a past fault: AddToQueue did not return the task, so the queue stalled.
    [Fact]
    public void EventQueueGoesOnOnlyWhenTheReturnedTasksContinueEventIsInvoked()
    {
        var queue = Add<EventQueue>();
        // Unlike ActionQueue, moving on here does not wait for a frame. Invoking continueEvent
        // runs a's callback and starts b inside the same call.
        EventWithCallback task = queue.AddToQueue(() => log.Add("a"), () => log.Add("a done"));
        queue.AddToQueue(() => log.Add("b"));
        Engine.Step();
        Assert.Equal(new[] { "a" }, log);
        task.continueEvent();
        Assert.Equal(new[] { "a", "a done", "b" }, log);
    }

    [Fact]
    public void EventQueueTaskWhoseContinueEventFiredWhileQueuedDoesNotWait()
    {
        var queue = Add<EventQueue>();
        EventWithCallback first = queue.AddToQueue(() => log.Add("a"), () => { });
        // b's continueEvent fires while a is still running. When a continues, b runs and is passed
        // straight away, and c follows in the same call.
        queue.AddToQueue(() => log.Add("b"), () => { }).continueEvent();
        queue.AddToQueue(() => log.Add("c"));
        Assert.Equal(new[] { "a" }, log);
        first.continueEvent();
        Assert.Equal(new[] { "a", "b", "c" }, log);
    }

    [Fact]
    public void TemporaryObserversRunOnceAtTheNextRaiseOrAtOnceWhileClamped()
    {
        Event evt = ScriptableObject.CreateInstance<Event>(), unclamp = ScriptableObject.CreateInstance<Event>();
        // Raising unclamp unclamps evt. Temporary observers run on the next Raise only, including
        // one added by an observer during that Raise, and a second Raise runs none. While evt is
        // clamped after a Raise, an added observer runs at once; after unclamping it waits for the
        // next Raise.
        unclamp.unclamps.Add(evt);
        evt.AddTemporaryObserver(() => log.Add("before"));
        evt.AddTemporaryObserver(() => evt.AddTemporaryObserver(() => log.Add("nested")));
        Assert.Empty(log);
        evt.Raise();
        Assert.Equal(new[] { "before", "nested" }, log);
        evt.Raise();
        Assert.Equal(2, log.Count);
        evt.AddTemporaryObserver(() => log.Add("after"));
        Assert.Equal("after", log[^1]);
        unclamp.Raise();
        evt.AddTemporaryObserver(() => log.Add("unclamped"));
        Assert.Equal("after", log[^1]);
        evt.Raise();
        Assert.Equal("unclamped", log[^1]);
    }

    [Fact]
    public void PersistentObserversRunAtEveryRaiseUntilRemoved()
    {
        Event evt = ScriptableObject.CreateInstance<Event>();
        // The same local function is passed to add and to remove, so removal matches it and the
        // third Raise goes unrecorded.
        void Observer() => log.Add("");
        evt.AddPersistentObserver(Observer);
        evt.Raise();
        evt.Raise();
        evt.RemovePersistentObserver(Observer);
        evt.Raise();
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void TweenRunsFromStartToEndOverItsDurationAndFinishesOnce()
    {
        var tween = new Tween();
        Assert.True(tween.isFinished);
        float value = 0;
        // Goes from 2 to 4 over one second. Halfway the value is about 3; after 1.5 s it is
        // exactly 4 and onFinished has fired once.
        tween.Set(v => value = v, 1, null, 2, 4);
        tween.onFinished += () => log.Add("finished");
        tween.Start();
        Assert.False(tween.isFinished);
        Engine.Run(0.5f);
        Assert.InRange(value, 2.9f, 3.1f);
        Engine.Run(1);
        Assert.Equal(4, value);
        Assert.True(tween.isFinished);
        Assert.Equal(new[] { "finished" }, log);
    }

    [Fact]
    public void TweenCancelStopsOnlyARunningTweenAndSetDropsOldHandlers()
    {
        var tween = new Tween();
        int updates = 0;
        // Cancel before Start does nothing. After one running frame, Cancel stops updates at one
        // and raises onCanceled. The later Set clears that handler, so the second Cancel adds
        // nothing to the log.
        tween.Set(_ => updates++, 1, null, 0, 1);
        tween.onCanceled += () => log.Add("canceled");
        tween.Cancel();
        Assert.Empty(log);
        tween.Start();
        Engine.Step();
        tween.Cancel();
        Engine.Run(0.5f);
        Assert.Equal(1, updates);
        Assert.Equal(new[] { "canceled" }, log);
        tween.Set(_ => { }, 1, null, 0, 1);
        tween.Start();
        tween.Cancel();
        Assert.Single(log);
    }
}
