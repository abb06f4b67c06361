/*
 * UnityEvent carrying a Character, serializable so listeners can be assigned.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class CharacterEvent : UnityEvent<Character>
{
    
}
