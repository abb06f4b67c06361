/*
 * Fades the screen, swaps game content for the main menu, then fades back. When the FadeIn tween
 * finishes, proxies tagged gameTag stream out and proxies tagged mainMenuTag load, and a FadeOut
 * tween starts at once without waiting for those loads. The image is hidden on the menu's
 * loading-in event and shown on its loading-out event while enabled.
 */
#nullable enable

using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FadeAndExitToMenu : MonoBehaviour
{
    public SharedTag mainMenuTag;
    public SharedTag gameTag;
    public LoadBootstrap bootstrap;
    public Image image;
    public Event onMainMenuFinishedLoadingIn;
    public Event onMainMenuFinishedLoadingOut;
    private Tween? fade;

    private void OnEnable()
    {
        onMainMenuFinishedLoadingIn.AddPersistentObserver(OnMainMenuFinishedIn);
        onMainMenuFinishedLoadingOut.AddPersistentObserver(OnMainMenuFinishedOut);
    }

    private void OnMainMenuFinishedIn()
    {
        image.enabled = false;
    }

    private void OnMainMenuFinishedOut()
    {
        image.enabled = true;
    }

    public void Fade()
    {
        // A call while a fade is running is ignored.
        if (fade != null && !fade.isFinished)
        {
            return;
        }

        fade = FadePlane.main.FadeIn();
        fade.onFinished += OnFinishedFading;
        fade.Start();
    }
    private void OnFinishedFading()
    {
        foreach (var proxy in SaveGroupProxy.all
            .Where(proxy => proxy.category == gameTag))
        {
            // alsoSave false only skips the proxy's own flag file; StreamOut still saves the
            // loaded group's data.
            proxy.StreamOut(alsoSave: false);
        }

        foreach (var proxy in SaveGroupProxy.all
            .Where(proxy => proxy.category == mainMenuTag))
        {
            proxy.Load(alsoSave: false);
        }

        fade = FadePlane.main.FadeOut();
        fade.Start();
    }

    private void OnDisable()
    {
        onMainMenuFinishedLoadingIn.RemovePersistentObserver(OnMainMenuFinishedIn);
        onMainMenuFinishedLoadingOut.RemovePersistentObserver(OnMainMenuFinishedOut);
    }
}
