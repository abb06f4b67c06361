/*
 * Saves and loads a set of ISaveable components, one file per component. OnEnable keeps the listed
 * components that are not null, gives each a path built from the persistent data folder, the asset
 * GUID and its index, then loads them with every Preload run before any LoadFromDisk. Saves write
 * each component's JSON to its own path; ClearSceneSaveData deletes every file in the persistent
 * data folder except the player log.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Component = UnityEngine.Component;
using UnityEngine.AddressableAssets;

public class SaveGroup : MonoBehaviour
{
    public struct SaveData
    {
        public string[] saveableJson;
    }

    public AssetReference assetRef = null!;
    public List<Component> saveables = null!;

    private ISaveable[] saveableComponents = Array.Empty<ISaveable>();

    const string windowsLogName = "Player.log";

    public void OnEnable()
    {
        // Each non-null entry must implement ISaveable, or Cast throws.
        saveableComponents = saveables
            .Where(saveable => saveable != null)
            .Cast<ISaveable>()
            .ToArray();

        for (int i = 0; i < saveableComponents.Length; i++)
        {
            // With GUID G, index 0 reads G_0; reordering the list changes which file each
            // component reads.
            saveableComponents[i].path = $"{savePath}_{i}";
        }

        Load();
    }

    string savePath => Application.persistentDataPath + "/" + assetRef.AssetGUID;

    public static void ClearSceneSaveData()
    {
        DirectoryInfo directory = new(Application.persistentDataPath);
        // The listing is copied before any file is deleted.
        FileInfo[] files = directory.EnumerateFiles().ToArray();
        foreach (FileInfo info in files)
        {
            // The log is skipped by name, ignoring case; subfolders are not touched.
            if (string.Equals(info.Name, windowsLogName, StringComparison.OrdinalIgnoreCase)) continue;
            info.Delete();
        }
    }
    public void ClearSaveData()
    {
        foreach (ISaveable saveableComponent in saveableComponents)
        {
            FileInfo info = new(saveableComponent.path);
            if (!info.Exists)
            {
                continue;
            }

            info.Delete();
        }
    }

    public void SaveSync()
    {
        foreach (ISaveable saveableComponent in saveableComponents)
        {
            saveableComponent.SaveSync(saveableComponent.SaveToJson());
        }
    }
    public async Task SaveAsync()
    {
        List<Task> tasks = new(saveableComponents.Length);

        tasks.AddRange(saveableComponents
            .Select(saveable => saveable.SaveAsync(saveable.SaveToJson())));

        await Task.WhenAll(tasks);
    }

    void Load()
    {
        foreach (ISaveable saveableComponent in saveableComponents)
        {
            saveableComponent.Preload();
        }

        foreach (ISaveable saveableComponent in saveableComponents)
        {
            saveableComponent.LoadFromDisk();
        }
    }
}
