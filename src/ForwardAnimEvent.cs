/*
 * Raises the Event paired with a given name; only the first matching entry fires and unknown names
 * do nothing.
 */
#nullable enable

using System.Collections.Generic;
using UnityEngine;

public class ForwardAnimEvent : MonoBehaviour
{
    public List<EventByName> events = null!;

    public void Forward(string name)
    {
        foreach (EventByName item in events)
        {
            if (item.name == name)
            {
                item.evt.Raise();
                break;
            }
        }
    }
}
