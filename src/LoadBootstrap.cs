#nullable enable

using UnityEngine;

/// <summary>
/// The game's start: loads every section, each as its saved state, alwaysLoad and activeByDefault say.
/// </summary>
public class LoadBootstrap : MonoBehaviour
{
    private void Start()
    {
        foreach (SaveGroupProxy proxy in SaveGroupProxy.all)
        {
            proxy.Load();
        }
    }
}
