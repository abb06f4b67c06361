#nullable enable

using UnityEngine;

public class MatchPos : MonoBehaviour
{
    public Transform target = null!;

    // Update is called once per frame
    void Update()
    {
        if (target)
        {
            transform.position = target.position;   
        }
    }
}
