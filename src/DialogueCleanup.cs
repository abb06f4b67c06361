/*
 * Declares a component with no members that Unity also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DialogueCleanup : MonoBehaviour
{
	
}
