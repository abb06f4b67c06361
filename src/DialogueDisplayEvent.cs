/*
 * A ValueEvent typed to DialogueDisplay, creatable from the Create menu.
 */
#nullable enable

using UnityEngine;

[CreateAssetMenu]
public class DialogueDisplayEvent : ValueEvent<DialogueDisplay>
{

}
