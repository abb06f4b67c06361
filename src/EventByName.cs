/*
 * A serializable pairing of a name with an Event.
 */
#nullable enable

using System;

[Serializable]
public class EventByName
{
    public string name;
    public Event evt;
}
