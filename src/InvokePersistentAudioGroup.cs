/*
 * Loads an AudioGroup prefab through Addressables on the first FadeIn, creates one instance under
 * this object and fades it in. Later FadeIn and FadeOut calls act on that instance, and the handle
 * is released on destroy.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class InvokePersistentAudioGroup : MonoBehaviour
{
    public AssetReference reference;
    AsyncOperationHandle<GameObject> handle;
    [System.NonSerialized]
    public AudioGroup audioGroup;

    float fadeDuration;
    void Invoke()
    {
        // A load under way fades in with the latest duration once it completes.
        if (audioGroup || (handle.IsValid() && !handle.IsDone))
            return;
        handle = Addressables.LoadAssetAsync<GameObject>(reference);
        handle.Completed += OnFinishedLoading;
    }
    private void OnFinishedLoading(AsyncOperationHandle<GameObject> handle)
    {
        audioGroup = Instantiate(handle.Result.GetComponent<AudioGroup>(), transform);
        FadeIn(fadeDuration);


    }
    public void FadeIn(float duration)
    {
        // Ignored while already audible; the duration is stored before any load, so
        // OnFinishedLoading uses it.
        if (audioGroup && audioGroup.source.isPlaying)
            return;
        fadeDuration = duration;
        if (!audioGroup)
        {
            Invoke();
            return;
        }
        audioGroup.FadeIn(fadeDuration);
    }
    public void FadeOut(float duration)
    {
        if (!audioGroup)
            return;
        // Skipped when silent with no repeat pause set; with timeBetweenLoopsMax above zero the
        // group may be between loops, so fading still clears its clip and stops the next repeat.
        if (!audioGroup.source.isPlaying && audioGroup.timeBetweenLoopsMax == 0)
            return;
        audioGroup.FadeOut(duration);
    }
    void OnDestroy()
    {
        if (handle.IsValid())
            Addressables.Release(handle);
    }
}
