/*
 * Serializes a ScreenOrientation value and exposes a public Toggle method.
 */
using UnityEngine;

public class ToggleRotation : MonoBehaviour
{
    public ScreenOrientation orientation;

    void Start()
    {
        
    }

    public void Toggle() {
        
    }
}
