/*
 * Loads an AudioGroup prefab through Addressables once and reuses the handle. Each Invoke adds a
 * completion callback that spawns a copy under this object and plays it, and the handle is
 * released on destroy.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class InvokeAudioGroup : MonoBehaviour
{
    public AssetReference reference;
    public AsyncOperationHandle<GameObject> handle;
    public void Invoke()
    {
        if (!handle.IsValid())
        {
            handle = Addressables.LoadAssetAsync<GameObject>(reference);
        }
        handle.Completed += OnFinishedLoading;
    }
    private void OnFinishedLoading(AsyncOperationHandle<GameObject> handle)
    {
        Instantiate(handle.Result.GetComponent<AudioGroup>(), transform).PlayRandom();

    }
    void OnDestroy()
    {
        if (handle.IsValid())
            Addressables.Release(handle);
    }
}
