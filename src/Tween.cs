#nullable enable

using System;
using UnityEngine;

/// <summary>
/// Drives a value from one end to the other over a duration, eased by a curve, a step each tick.
/// </summary>
public class Tween
{
    public float duration;
    public AnimationCurve? easing;
    public Action<float>? onUpdated;
    public Action<float>? onUpdatedLate;
    public Action? onFinished;
    public Action? onCanceled;

    private Action<float>? op;
    private float from;
    private float to = 1;
    private float elapsed;
    private bool running;

    public bool isFinished => !running;

    public void Set(Action<float> op, float duration, AnimationCurve? easing, float from, float to)
    {
        this.op = op;
        this.duration = duration;
        this.easing = easing;
        this.from = from;
        this.to = to;
        // Every caller adds its handlers again after Set, so those of the run before are dropped.
        onUpdated = null;
        onUpdatedLate = null;
        onFinished = null;
        onCanceled = null;
    }

    public void Start()
    {
        elapsed = 0;
        running = true;
        Ticker.onUpdate -= Tick;
        Ticker.onUpdate += Tick;
    }

    /// <summary>
    /// Stops a running tween; onCanceled is called only when it was running.
    /// </summary>
    public void Cancel()
    {
        if (!running)
        {
            return;
        }

        Stop();
        onCanceled?.Invoke();
    }

    private void Stop()
    {
        running = false;
        Ticker.onUpdate -= Tick;
    }

    private void Tick()
    {
        elapsed += Time.deltaTime;
        float progress = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        float value = Mathf.LerpUnclamped(from, to, easing != null ? easing.Evaluate(progress) : progress);
        op?.Invoke(value);
        onUpdated?.Invoke(value);
        onUpdatedLate?.Invoke(value);
        if (!running || progress < 1)
        {
            return;
        }

        Stop();
        onFinished?.Invoke();
    }
}
