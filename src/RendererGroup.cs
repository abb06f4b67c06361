/*
 * Holds an Inspector-assigned array of renderers and has no behaviour of its own.
 */
#nullable enable

using UnityEngine;

public class RendererGroup : MonoBehaviour
{
    public Renderer[] renderers = null!;
}
