/*
 * Stands in a scene for an Addressable prefab carrying a SaveGroup, streaming an instance in as
 * its child and out again and keeping a small file that records whether an instance was live.
 * Enabled proxies sit in the static all list, which callers scan by category or identifier. Load
 * reads that file, or falls back to defaults, to decide on StreamIn; FinishedStreamingIn records
 * target, clears loading, may save the flag and raises onFinishedStreamingIn. StreamOut saves the
 * group's data, releases the instance and may rewrite the flag.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class SaveGroupProxy : MonoBehaviour
{
    public class SaveData
    {
        public bool active;
    }

    /// <summary>
    /// Static, so it outlives scenes; membership follows OnEnable and OnDisable.
    /// </summary>
    public static List<SaveGroupProxy> all = new List<SaveGroupProxy>();

    public string identifier = null!;
    public AssetReference assetRef = null!;
    public AsyncOperationHandle<GameObject> handle;

    public bool alwaysLoad;
    public bool activeByDefault;
    public Event onFinishedStreamingIn = null!;
    public Event onFinishedStreamingOut = null!;

    [System.NonSerialized]
    public SaveGroup? target;
    public SharedTag category = null!;

    [System.NonSerialized]
    public bool loading;

    private bool saveAfterLoading;

    private void OnEnable()
    {
        all.Add(this);
    }

    private void OnDisable()
    {
        all.Remove(this);
    }

    public void Save()
    {
        SaveAsync();
    }

    public async Task SaveAsync()
    {
        SaveData data = new SaveData()
        {
            active =  handle.IsValid(),
        };
        string json = JsonUtility.ToJson(data);
        byte[] bytes = Array.Empty<byte>();
        await Task.Run(() => bytes = Encoding.ASCII.GetBytes(json));
        await File.WriteAllBytesAsync(savePath, bytes);
    }

    public void SaveSync()
    {
        SaveData data = new SaveData()
        {
            active =  handle.IsValid(),
        };
        string json = JsonUtility.ToJson(data);
        byte[] bytes = Encoding.ASCII.GetBytes(json);
        File.WriteAllBytes(savePath, bytes);
    }

    public string savePath => Application.persistentDataPath + "/" + assetRef.AssetGUID + "_proxy";

    public void Load(bool evenIfNotActiveByDefault = false, bool alsoSave = true)
    {
        // A live instance returns early; target tests false once its object is destroyed, so a
        // released group can load again.
        if (target)
        {
            return;
        }

        // With no flag file, alwaysLoad is not checked: only activeByDefault or the caller's force
        // flag start a load.
        if (!File.Exists(savePath))
        {
            if (activeByDefault || evenIfNotActiveByDefault)
            {
                loading = true;
                StreamIn(alsoSave: alsoSave);
            }
            return;
        }

        byte[] bytes = File.ReadAllBytes(savePath);
        SaveData data = JsonUtility.FromJson<SaveData>(Encoding.ASCII.GetString(bytes));
        if (data.active || alwaysLoad || evenIfNotActiveByDefault)
        {
            loading = true;
            StreamIn(alsoSave);
        }
    }

    public void StreamIn(bool alsoSave = true)
    {
        // A valid handle means an instance exists or is on its way, so repeat calls do nothing and
        // keep the earlier alsoSave.
        if (handle.IsValid())
        {
            return;
        }

        saveAfterLoading = alsoSave;
        handle = Addressables.InstantiateAsync(assetRef, transform);
        handle.Completed += FinishedStreamingIn;
    }
    public void StreamOut(bool alsoSave = true)
    {
        // The task is not awaited, so only a failure already raised when the call returns is
        // logged here.
        if (StreamOutAsync(alsoSave).Exception is { } exception)
        {
            Debug.LogError($"Async save task on save group {name} threw exceptions: {exception.Message}");
        }
    }

    public async Task StreamOutAsync(bool alsoSave = true)
    {
        if (!handle.IsValid())
        {
            return;
        }

        if (target)
        {
            // Group data is saved before the instance is released.
            await target.SaveAsync();
        }

        Addressables.ReleaseInstance(handle);
        onFinishedStreamingOut?.Raise();
        if (alsoSave)
        {
            Save();
        }
    }
    public void StreamOutSync(bool alsoSave = true)
    {
        if (!handle.IsValid())
        {
            return;
        }

        if (target)
        {
            target.SaveSync();
        }

        Addressables.ReleaseInstance(handle);
        if (alsoSave)
        {
            SaveSync();
        }
        onFinishedStreamingOut?.Raise();
    }

    private void FinishedStreamingIn(AsyncOperationHandle<GameObject> handle)
    {
        // On failure loading stays true, target stays unset and no event is raised.
        if (handle.Status == AsyncOperationStatus.Failed)
        {
            Debug.LogError("Could not load asset bundle with exception: " + handle.OperationException.Message);
            return;
        }

        target = handle.Result.GetComponent<SaveGroup>();
        // Strips the 7-character (Clone) suffix Unity appends, so Room(Clone) becomes Room.
        handle.Result.name = handle.Result.name[..^7];
        loading = false;

        if (saveAfterLoading)
        {
            Save();
        }
        onFinishedStreamingIn?.Raise();
    }
}
