/*
 * Raises an Event on every pointer tap, ignoring the pointer data.
 */
#nullable enable

using UnityEngine;

public class EventOnPointerTap : MonoBehaviour, IPointerTap
{
    public Event onPointerTapEvt = null!;
    public void OnPointerTap(PointerData data)
    {   
        onPointerTapEvt.Raise();
    }
}
