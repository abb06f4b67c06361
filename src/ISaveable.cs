/*
 * Contract for a component whose state round-trips through an ASCII JSON file at path, with
 * default file handling. SaveToDisk starts an async save without awaiting it. LoadFromDisk clears
 * loading and skips Load when the file is missing; otherwise loading is not touched here.
 */
#nullable enable

using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public interface ISaveable
{
    string SaveToJson();
    bool loading { get; set; }
    void Load(string json);
    string path { get; set; }
    void SaveToDisk()
    {
        SaveAsync(SaveToJson());
    }
    void SaveSync(string json)
    {
        // File.Delete on a missing path does not throw, so the first save works.
        File.Delete(path);
        File.WriteAllText(path, json, Encoding.ASCII);
    }
    async Task SaveAsync(string json)
    {
        File.Delete(path);
        Task task = File.WriteAllTextAsync(path, json, Encoding.ASCII);
        // WhenAny does not rethrow, so a failed write reaches the log below.
        await Task.WhenAny(task);
        if (task.Exception is { } exception)
        {
            Debug.LogError($"Async save task on save group {path} threw exception: {exception.Message}");
        }
    }

    void Preload() { }
    void LoadFromDisk()
    {
        FileInfo info = new(path);
        if (!info.Exists)
        {
            loading = false;
            return;
        }

        string text = File.ReadAllText(path, Encoding.ASCII);
        Load(text);
    }
}
