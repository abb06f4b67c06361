/*
 * Sets the animator's In flag while at least one collider is inside this trigger, counting enters
 * and exits so overlaps stay on until all leave.
 */
using UnityEngine;

public class CrosshairsTarget : MonoBehaviour
{
    private const string buttonInParam = "In";
    static readonly int inHash = Animator.StringToHash(buttonInParam);

    public Animator animator;

    int collidersInside;
    
    private void OnTriggerEnter(Collider other)
    {
        animator.SetBool(inHash, ++collidersInside > 0);
    }

    private void OnTriggerExit(Collider other)
    {
        animator.SetBool(inHash, --collidersInside > 0);
    }
}
