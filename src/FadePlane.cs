#nullable enable

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen image faded in to hide the scene and out to show it again.
/// </summary>
public class FadePlane : MonoBehaviour
{
    public static FadePlane main = null!;

    public Image image = null!;
    public float duration = 0.5f;
    public AnimationCurve easing = null!;

    private void Awake()
    {
        main = this;
    }

    public Tween FadeIn()
    {
        return FadeTo(1);
    }

    public Tween FadeOut()
    {
        return FadeTo(0);
    }

    /// <summary>
    /// A tween, not yet started. The start alpha is read on its first step, so the fade goes on from
    /// wherever the image stands when it starts.
    /// </summary>
    private Tween FadeTo(float alpha)
    {
        Tween tween = new();
        float? startAlpha = null;
        tween.Set(value =>
        {
            startAlpha ??= image.color.a;
            FadeToAlpha(Mathf.LerpUnclamped(startAlpha.Value, alpha, value));
        }, duration, easing, 0, 1);
        return tween;
    }

    public void FadeToAlpha(float alpha)
    {
        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }
}
