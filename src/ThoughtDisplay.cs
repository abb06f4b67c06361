using UnityEngine;

/// <summary>
/// Where the camera rig shows the thought picked for the focused dialogue.
/// </summary>
public class ThoughtDisplay : MonoBehaviour
{

}
