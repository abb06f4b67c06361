/*
 * Sets the Animator bool parameter named by key to the given state.
 */
using UnityEngine;

public class SetAnimParamBool : MonoBehaviour
{
    public string key;
    public Animator animator;
    public void Set(bool state)
    {
        animator.SetBool(key, state);
    }
}
