// Stand-ins for the engine packages the scripts use: UnityEngine.UI.Image, TextMesh Pro's TMP_Text (its
// renderedHeight worked out from the text wrapped to its RectTransform's width), Addressables with a
// catalog the host fills, and Unity.Collections' NativeList.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        /// <summary>The height of a line, in world units; a character is half as wide.</summary>
        public float fontSize = 0.25f;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The height of the text, word-wrapped greedily to the width of its RectTransform.</summary>
        public float renderedHeight
        {
            get
            {
                int perLine = Math.Max(1, (int)(rectTransform.sizeDelta.x / (fontSize / 2)));
                int lines = 0;
                foreach (string paragraph in text.TrimEnd('\n').Split('\n'))
                {
                    int used = 0;
                    lines++;
                    foreach (string word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (used > 0 && used + 1 + word.Length > perLine)
                        {
                            lines++;
                            used = 0;
                        }
                        if (used > 0)
                        {
                            used += 1 + word.Length;
                            continue;
                        }
                        lines += (word.Length - 1) / perLine;
                        used = (word.Length - 1) % perLine + 1;
                    }
                }
                return text.Length == 0 ? 0 : lines * fontSize;
            }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public string AssetGUID => m_AssetGUID;
    }

    public static class Addressables
    {
        /// <summary>
        /// Keyed by GUID string only, so an address or label that Addressables would resolve
        /// through its content catalog finds nothing here unless it was added under that exact
        /// string.
        /// </summary>
        static readonly Dictionary<string, Object> catalog = new();

        /// <summary>Puts an asset (a prefab, for instance) in the catalog under its GUID.</summary>
        public static void AddToCatalog(string guid, Object asset) => catalog[guid] = asset;

        static AsyncOperationHandle<T> Begin<T>(object key, Func<Object, T> make)
        {
            var operation = new AsyncOperation<T>();
            string guid = key is AssetReference reference ? reference.AssetGUID : key as string;
            Engine.Schedule(() =>
            {
                if (catalog.TryGetValue(guid ?? "", out Object asset)) operation.Complete(make(asset), null);
                else operation.Complete(default, new Exception($"No asset in the catalog under the key {guid}"));
            });
            return new AsyncOperationHandle<T>(operation);
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => Begin(key, asset => asset as T);
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null) =>
            Begin(key, asset => Object.Instantiate((GameObject)asset, parent));

        /// <summary>
        /// Only marks the handle invalid, and the asset stays loaded with nothing counted, unlike
        /// Addressables, which drops a reference count and may unload the asset.
        /// </summary>
        public static void Release<T>(AsyncOperationHandle<T> handle) => handle.operation.valid = false;

        /// <summary>Destroys an instance made by InstantiateAsync and releases its handle.</summary>
        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            if (!handle.IsValid()) return false;
            Object.Destroy(handle.Result);
            Release(handle);
            return true;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    class AsyncOperation<T>
    {
        internal bool valid = true, done;
        internal T result;
        internal Exception exception;
        internal readonly List<Action<AsyncOperationHandle<T>>> completed = new();

        internal void Complete(T value, Exception error)
        {
            result = value;
            exception = error;
            done = true;
            foreach (var handler in completed.ToList()) handler(new AsyncOperationHandle<T>(this));
        }
    }

    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<T>
    {
        internal readonly AsyncOperation<T> operation;
        internal AsyncOperationHandle(AsyncOperation<T> operation) { this.operation = operation; }

        public bool IsValid() => operation is { valid: true };
        public bool IsDone => operation is { done: true };
        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None : operation.exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public T Result => operation == null ? default : operation.result;
        public Exception OperationException => operation?.exception;

        /// <summary>Called when the operation completes, or at once when it has completed already.</summary>
        public event Action<AsyncOperationHandle<T>> Completed
        {
            add
            {
                if (operation.done) value(this);
                else operation.completed.Add(value);
            }
            remove => operation.completed.Remove(value);
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeList<T> where T : unmanaged
    {
        readonly List<T> items;
        /// <summary>
        /// The allocator is ignored and the items live in a managed list with no Dispose, unlike
        /// Unity.Collections, whose NativeList takes native memory that must be disposed.
        /// </summary>
        public NativeList(Allocator allocator) { items = new List<T>(); }
        public int Length => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(in T value) => items.Add(value);
        public void RemoveAt(int index) => items.RemoveAt(index);
    }

    public static class NativeArrayExtensions
    {
        public static int IndexOf<T, U>(this NativeList<T> list, U value) where T : unmanaged, IEquatable<U>
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].Equals(value)) return i;
            }
            return -1;
        }
    }
}
