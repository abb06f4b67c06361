/*
 * Moves this object back and forth along the points' positions, captured once at Start, using a
 * tween that runs the path reversed each time it finishes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LerpBetweenPoints : MonoBehaviour
{
    public List<Transform> points = new();

    public float duration;

    Vector3[] positions;

    Tween moveTween = new();

    public SharedAnimCurve easing;

    void Start()
    {
        positions = points.Select(point => point.position).ToArray();

        Move(positions);
    }
    
    void Move(Vector3[] positions)
    {
        moveTween = TweenExtensions.Move(this, transform, positions, duration);
        moveTween.easing = easing.curve;
        // Each finish reverses the leg just run and starts the next leg from the far end.
        moveTween.onFinished = () => Move(positions.Reverse().ToArray());
        moveTween.Start();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        // Draws the path between consecutive points in the editor when the object is selected.
        for (int i = 0; i < points.Count - 1; i++) {
            Gizmos.DrawLine(points[i].position, points[i+1].position);
        }
    }
}
