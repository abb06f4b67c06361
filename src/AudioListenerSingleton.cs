/*
 * Each new instance destroys the previously registered AudioListener component and publishes its
 * own listener as current.
 */
using UnityEngine;

public class AudioListenerSingleton : MonoBehaviour
{
    public AudioListener listener;
    public static AudioListener current;
    void Awake()
    {
        if (current)
            Destroy(current);
        current = listener;
    }


}
