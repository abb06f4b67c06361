/*
 * Loads streamed content behind a fade, then unloads the group holding this component. LoadTag or
 * LoadId sets the fade plane to full alpha, queues a sound, starts loading the matching proxies
 * with a wait for each, then queues a wait for the sound, the fade-out and finally StreamOut of
 * the parent proxy. Every step runs through the assigned ActionQueue, so each begins only after
 * the one before.
 */
#nullable enable

using System;
using UnityEngine;

public class FadeAndLoadProxy : MonoBehaviour
{
    public ActionQueue queue = null!;
    public AudioGroup audio = null!;
    private SaveGroupProxy thisProxy = null!;

    public Event unclampEvent = null!;
    public static bool resetSavesBeforeNextLoad;

    private void Start()
    {
        thisProxy = GetComponentInParent<SaveGroupProxy>();
    }

    public bool alsoSave = true;
    public void LoadTag(SharedTag tag)
    {
        unclampEvent.Raise();

        // The static flag wipes every save file once, before this load, then clears itself.
        if (resetSavesBeforeNextLoad)
        {
            SaveGroup.ClearSceneSaveData();
            resetSavesBeforeNextLoad = false;
        }

        FadeIn();

        foreach (SaveGroupProxy proxy in SaveGroupProxy.all)
        {
            if (proxy.category.name != tag.name)
            {
                continue;
            }

            proxy.Load(alsoSave: alsoSave);
            // Each closure captures its own loop variable, so each wait checks its own proxy.
            queue.AddToQueue(null, () => !proxy.loading);
        }

        WaitToFadeOut();
    }
    public void LoadId(string id)
    {
        FadeIn();
        foreach (SaveGroupProxy proxy in SaveGroupProxy.all)
        {
            if (!string.Equals(proxy.identifier, id, StringComparison.Ordinal))
            {
                continue;
            }

            proxy.Load(evenIfNotActiveByDefault: true, alsoSave: alsoSave);
            queue.AddToQueue(null, () => !proxy.loading);
            break;
        }

        WaitToFadeOut();
    }

    void FadeIn()
    {
        FadePlane.main.FadeToAlpha(1);
        if (audio)
        {
            queue.AddToQueue(audio.PlayRandom);
        }
    }

    void WaitToFadeOut()
    {
        queue.AddToQueue(null, () => audio == null || !audio.source.isPlaying);
        // FadeOut() builds its tween now; only Start is deferred until this entry runs.
        queue.AddToQueue(FadePlane.main.FadeOut().Start);

        queue.AddToQueue(() =>
        {
            thisProxy.StreamOut(alsoSave: alsoSave);
        });
    }
}
