// Stand-in for the Unity engine's camera and physics (UnityEngine.Camera, Screen, Collider, BoxCollider,
// Rigidbody, Physics, RaycastHit): a perspective projection for the screen size the host sets, ray casts
// against enabled box colliders, and trigger enter/exit messages each frame. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        /// <summary>
        /// These are plain writable fields that the host sets, whereas in Unity width and height
        /// are read-only properties.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new(0.19f, 0.3f, 0.47f, 0);

        float halfHeight => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * halfHeight * aspect), y = local.y / (local.z * halfHeight);
            return new Vector3((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = position.x / Screen.width * 2 - 1, y = position.y / Screen.height * 2 - 1, depth = position.z;
            Vector3 local = new(x * halfHeight * aspect * depth, y * halfHeight * depth, depth);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) => ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
        public Vector3 ScreenToViewportPoint(Vector3 position) => new(position.x / Screen.width, position.y / Screen.height, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal bool Raycast(Ray ray, out float distance)
        {
            Vector3 origin = transform.InverseTransformPoint(ray.origin), direction = transform.InverseTransformVector(ray.direction);
            Vector3 min = center - size / 2, max = center + size / 2;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (MathF.Abs(direction[axis]) < 1E-8f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) enter = float.PositiveInfinity;
                    continue;
                }
                float a = (min[axis] - origin[axis]) / direction[axis], b = (max[axis] - origin[axis]) / direction[axis];
                enter = MathF.Max(enter, MathF.Min(a, b));
                exit = MathF.Min(exit, MathF.Max(a, b));
            }
            distance = enter;
            return enter <= exit && enter >= 0;
        }

        /// <summary>The box in world space: its centre, its axes and its half extents along them.</summary>
        (Vector3 centre, Vector3[] axes, float[] extents) WorldBox()
        {
            Vector3 scale = transform.lossyScale;
            Quaternion rotation = transform.rotation;
            return (transform.TransformPoint(center),
                new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward },
                new[] { MathF.Abs(size.x * scale.x) / 2, MathF.Abs(size.y * scale.y) / 2, MathF.Abs(size.z * scale.z) / 2 });
        }

        /// <summary>Separating axis test between two oriented boxes.</summary>
        internal bool Overlaps(BoxCollider other)
        {
            var a = WorldBox();
            var b = other.WorldBox();
            Vector3 between = b.centre - a.centre;
            var axes = a.axes.Concat(b.axes).Concat(a.axes.SelectMany(x => b.axes.Select(y => Vector3.Cross(x, y))));
            foreach (Vector3 axis in axes.Where(axis => axis.sqrMagnitude > 1E-6f))
            {
                float reach = Enumerable.Range(0, 3).Sum(i => MathF.Abs(Vector3.Dot(a.axes[i], axis)) * a.extents[i] + MathF.Abs(Vector3.Dot(b.axes[i], axis)) * b.extents[i]);
                if (MathF.Abs(Vector3.Dot(between, axis)) > reach) return false;
            }
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public static class Physics
    {
        static HashSet<(BoxCollider trigger, BoxCollider other)> touching = new();

        static IEnumerable<BoxCollider> Colliders() =>
            Engine.awake.OfType<BoxCollider>().Where(collider => collider.enabled && collider.gameObject.live);

        /// <summary>
        /// Only box colliders can be hit and a hit carries just the point and the collider, whereas
        /// Unity tests every collider type and also reports the distance and the normal.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (BoxCollider collider in Colliders().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0))
            {
                if (collider.Raycast(ray, out float distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = ray.GetPoint(distance), collider = collider });
                }
            }
            return hits.ToArray();
        }

        internal static void UpdateTriggers()
        {
            var colliders = Colliders().ToList();
            // Pairs are found without any Rigidbody, whereas Unity needs one on at least one of
            // the two colliders before it reports a trigger contact.
            var now = colliders.Where(c => c.isTrigger)
                .SelectMany(trigger => colliders.Where(other => other != trigger && trigger.Overlaps(other)).Select(other => (trigger, other)))
                .ToHashSet();
            // Messages go only to the trigger's object and there is no OnTriggerStay. Unity sends
            // the enter and exit messages to the other collider's object too and repeats
            // OnTriggerStay while the two touch.
            foreach (var (trigger, other) in now.Except(touching)) Tell(trigger, "OnTriggerEnter", other);
            foreach (var (trigger, other) in touching.Except(now)) Tell(trigger, "OnTriggerExit", other);
            touching = now;
        }

        static void Tell(BoxCollider trigger, string message, Collider other)
        {
            if (!trigger.gameObject.live) return;
            foreach (Component component in trigger.gameObject.components.ToList()) Engine.Send(component, message, other);
        }
    }
}
