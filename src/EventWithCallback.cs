/*
 * An EventQueue task; clamped records a signal fired before it started.
 */
#nullable enable

using System;

public class EventWithCallback
{
    public Action? performAction;
    public Action? continueEvent;
    public bool clamped;

    public void Clamp()
    {
        clamped = true;
    }
}
