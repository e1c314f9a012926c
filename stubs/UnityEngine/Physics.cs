// Stand-in for Unity's 2D physics and animation modules (Rigidbody2D, Collider2D, Physics2D,
// LayerMask, Animator). There is no simulation: every collider is one grid cell (a unit box), the
// physics step only finds triggers that begin to overlap, and the Animator draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D { }

    public class Rigidbody2D : Component
    {
        /// <summary>
        /// Moves at once, keeping z; Unity moves the body at the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) =>
            transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class LayerMask
    {
        /// <summary>
        /// The project's layers as its settings name them: Unity's built-in ones, then "Wall".
        /// </summary>
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Wall" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static List<Collider2D> Colliders() =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();

        /// <summary>
        /// The nearest collider on the layers of layerMask that the ray from origin crosses within
        /// distance; a ray that starts inside a collider hits it, as Unity's does by default.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            direction.Normalize();
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (var collider in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                Vector2 centre = collider.transform.position;
                float enter = 0f, exit = distance;
                foreach (var (from, step, middle) in new[] { (origin.x, direction.x, centre.x), (origin.y, direction.y, centre.y) })
                {
                    if (Math.Abs(step) < 1e-6f)
                    {
                        if (Math.Abs(from - middle) > 0.5f)
                            exit = -1f;
                        continue;
                    }
                    float t1 = (middle - 0.5f - from) / step, t2 = (middle + 0.5f - from) / step;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = collider;
                }
            }
            return hit;
        }

        /// <summary>
        /// Sends OnTriggerEnter2D to both objects when two enabled colliders, one of them a trigger,
        /// begin to overlap on the grid (x and y; z is ignored).
        /// </summary>
        internal static void Step()
        {
            var colliders = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Vector3 pa = a.transform.position, pb = b.transform.position;
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Math.Abs(pa.x - pb.x) < 1f && Math.Abs(pa.y - pb.y) < 1f)
                        now.Add((a, b));
                }
            foreach (var (a, b) in now.Where(p => !touching.Contains(p) && !touching.Contains((p.Item2, p.Item1))).ToList())
            {
                Engine.SendAll(a.gameObject, "OnTriggerEnter2D", b);
                Engine.SendAll(b.gameObject, "OnTriggerEnter2D", a);
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void SetTrigger(string name) { }
    }
}
