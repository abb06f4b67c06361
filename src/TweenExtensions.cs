#nullable enable

using UnityEngine;

public static class TweenExtensions
{
    /// <summary>
    /// A tween, not yet started, that moves the transform along the positions at an even speed, so the
    /// whole path takes duration seconds. It stops when its owner is destroyed.
    /// </summary>
    public static Tween Move(this MonoBehaviour owner, Transform transform, Vector3[] positions, float duration)
    {
        float[] distances = new float[positions.Length];
        for (int i = 1; i < positions.Length; i++)
        {
            distances[i] = distances[i - 1] + Vector3.Distance(positions[i - 1], positions[i]);
        }

        Tween tween = new();
        tween.Set(value =>
        {
            if (!owner)
            {
                tween.Cancel();
                return;
            }

            transform.position = PointAlong(positions, distances, value);
        }, duration, null, 0, 1);
        return tween;
    }

    private static Vector3 PointAlong(Vector3[] positions, float[] distances, float value)
    {
        float target = Mathf.Clamp01(value) * distances[^1];
        for (int i = 1; i < positions.Length; i++)
        {
            if (target <= distances[i] && distances[i] > distances[i - 1])
            {
                return Vector3.Lerp(positions[i - 1], positions[i], (target - distances[i - 1]) / (distances[i] - distances[i - 1]));
            }
        }

        return positions[^1];
    }
}
