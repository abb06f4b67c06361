/*
 * Defines a component that only holds one sprite renderer reference.
 */
using UnityEngine;

public class DialogueDirectionArrow : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes it and shows it in the Inspector.
    /// </summary>
    public SpriteRenderer appearance;
}
