// Stand-in for Unity's 2D physics queries: circle, box and edge colliders, Physics2D.Raycast and
// OverlapPoint over the active ones, and RaycastHit2D. No bodies and no simulation. Also the 3D
// Collider, as a box that a Ray (Bounds.cs) is cast against, with an empty RaycastHit.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        public Vector2 offset;

        public abstract Bounds bounds { get; }

        public abstract bool OverlapPoint(Vector2 point);

        internal abstract float RayEntry(Vector2 origin, Vector2 direction);

        internal override void Attached() => all.Add(this);

        internal override void Detached() => all.Remove(this);

        protected Vector2 World(Vector2 local) => transform.TransformPoint(local + offset);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        Vector2 center => World(Vector2.zero);

        float worldRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));

        public override Bounds bounds => new Bounds(new Vector3(center.x, center.y, transform.position.z), new Vector3(2 * worldRadius, 2 * worldRadius, 0));

        public override bool OverlapPoint(Vector2 point) => (point - center).sqrMagnitude <= worldRadius * worldRadius;

        internal override float RayEntry(Vector2 origin, Vector2 direction)
        {
            Vector2 toOrigin = origin - center;
            float b = Vector2.Dot(toOrigin, direction);
            float discriminant = b * b - (toOrigin.sqrMagnitude - worldRadius * worldRadius);
            return discriminant < 0 ? -1 : -b - Mathf.Sqrt(discriminant);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(World(-size / 2), Vector3.zero);
                b.Encapsulate(World(size / 2));
                b.Encapsulate(World(new Vector2(size.x, -size.y) / 2));
                b.Encapsulate(World(new Vector2(-size.x, size.y) / 2));
                b.center = new Vector3(b.center.x, b.center.y, transform.position.z);
                return b;
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 local = (Vector2)transform.InverseTransformPoint(point) - offset;
            return Mathf.Abs(local.x) <= size.x / 2 && Mathf.Abs(local.y) <= size.y / 2;
        }

        internal override float RayEntry(Vector2 origin, Vector2 direction)
        {
            Vector2 from = (Vector2)transform.InverseTransformPoint(origin) - offset;
            Vector2 step = (Vector2)transform.InverseTransformPoint(origin + direction) - offset - from;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? from.x : from.y, d = axis == 0 ? step.x : step.y, half = (axis == 0 ? size.x : size.y) / 2;
                if (d == 0)
                {
                    if (Mathf.Abs(o) > half)
                    {
                        return -1;
                    }
                    continue;
                }
                float t1 = (-half - o) / d, t2 = (half - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far ? near : -1;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(World(points[0]), Vector3.zero);
                foreach (Vector2 p in points)
                {
                    b.Encapsulate(World(p));
                }
                return b;
            }
        }

        public override bool OverlapPoint(Vector2 point) => false;

        internal override float RayEntry(Vector2 origin, Vector2 direction)
        {
            float nearest = -1;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector2 a = World(points[i]), edge = World(points[i + 1]) - a;
                float denominator = direction.x * edge.y - direction.y * edge.x;
                if (denominator == 0)
                {
                    continue;
                }
                Vector2 diff = a - origin;
                float t = (diff.x * edge.y - diff.y * edge.x) / denominator;
                float u = (diff.x * direction.y - diff.y * direction.x) / denominator;
                if (t >= 0 && u >= 0 && u <= 1 && (nearest < 0 || t < nearest))
                {
                    nearest = t;
                }
            }
            return nearest;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            direction = direction.normalized;
            var hit = new RaycastHit2D();
            foreach (Collider2D c in Collider2D.all)
            {
                if (!c.isActiveAndEnabled)
                {
                    continue;
                }
                float entry = c.OverlapPoint(origin) ? 0 : c.RayEntry(origin, direction);
                if (entry >= 0 && entry <= distance && (hit.collider == null || entry < hit.distance))
                {
                    // Only the collider and distance are filled in, unlike Unity, whose hit also
                    // gives the point, normal and fraction.
                    hit = new RaycastHit2D { collider = c, distance = entry };
                }
            }
            return hit;
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            Collider2D found = null;
            foreach (Collider2D c in Collider2D.all)
            {
                if (c.isActiveAndEnabled && c.OverlapPoint(point) && (found == null || c.transform.position.z < found.transform.position.z))
                {
                    found = c;
                }
            }
            return found;
        }
    }
}

namespace UnityEngine
{
    public struct RaycastHit { }

    // The 3D collider as its axis-aligned bounds; the game casts rays against it only.
    public class Collider : Component
    {
        /// <summary>
        /// A plain field that the game sets directly, unlike Unity, where bounds is read-only and
        /// comes from the collider's shape and transform.
        /// </summary>
        public Bounds bounds;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float near = 0, far = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                float min = axis == 0 ? bounds.min.x : axis == 1 ? bounds.min.y : bounds.min.z;
                float max = axis == 0 ? bounds.max.x : axis == 1 ? bounds.max.y : bounds.max.z;
                if (d == 0)
                {
                    if (o < min || o > max)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far;
        }
    }
}
