#nullable enable

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named bool values shared between scripts. The asset keeps the values as authored; a play reads and
/// changes those of its runtime instance, and each change is told to onBoolChanged.
/// </summary>
[CreateAssetMenu]
public class Blackboard : ScriptableObject
{
    [Serializable]
    public class BoolEntry
    {
        public string key = "";
        public bool value;
    }

    public List<BoolEntry> bools = new();

    public Action<string, bool>? onBoolChanged;

    [NonSerialized]
    private Blackboard? instance;

    public Blackboard runtimeInstance => instance ??= Instantiate(this);

    public bool GetBool(string key)
    {
        return bools.Find(entry => entry.key == key)?.value ?? false;
    }

    public void SetBool(string key, bool value)
    {
        List<BoolEntry> values = runtimeInstance.bools;
        BoolEntry? entry = values.Find(item => item.key == key);
        if (entry == null)
        {
            entry = new BoolEntry { key = key };
            values.Add(entry);
        }

        if (entry.value == value)
        {
            return;
        }

        entry.value = value;
        onBoolChanged?.Invoke(key, value);
    }
}
