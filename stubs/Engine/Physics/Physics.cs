// Stand-in for the Unity engine: Physics queries over collider bounds (AABB) and the fixed step that moves bodies and sends trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1
    }

    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int mask)
        {
            return new LayerMask { m_Mask = mask };
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        private static List<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query != QueryTriggerInteraction.Ignore;
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                list.Add(c);
            }
            return list;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>
        /// Queries in this stub test each collider's world AABB rather than its shape, so rotated
        /// boxes and meshes are hit sooner than in Unity. Hits are also sorted nearest first, while
        /// Unity returns RaycastAll hits in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits.ToArray();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                RaycastHit hit;
                if (RayBox(origin, dir, c.bounds, out hit) && hit.distance <= maxDistance)
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Slab test; a ray that starts inside a box does not hit it, as in the engine.
        private static bool RayBox(Vector3 origin, Vector3 dir, Bounds b, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 min = b.min, max = b.max;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - origin[i]) / dir[i];
                float t2 = (max[i] - origin[i]) / dir[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tNear) { tNear = t1; axis = i; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0f) return false;
            hit.distance = tNear;
            hit.point = origin + dir * tNear;
            return true;
        }

        /// <summary>
        /// Overlap here is the distance from the center to the collider's AABB, so a mesh or a
        /// rotated box can be reported where Unity, which tests the actual shape, would not report
        /// it.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        /// <summary>
        /// Only trigger messages are sent in this stub; Unity also resolves contacts between solid
        /// colliders and sends OnCollisionEnter, OnCollisionStay and OnCollisionExit.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
                body.Step(step);

            var colliders = Colliders(AllLayers, QueryTriggerInteraction.Collide);
            var bounds = new Bounds[colliders.Count];
            var bodies = new Rigidbody[colliders.Count];
            for (int i = 0; i < colliders.Count; i++)
            {
                bounds[i] = colliders[i].bounds;
                bodies[i] = colliders[i].attachedRigidbody;
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (!colliders[i].isTrigger && !colliders[j].isTrigger) continue;
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] == bodies[j]) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    bool swap = colliders[i].GetInstanceID() > colliders[j].GetInstanceID();
                    now.Add(swap ? (colliders[j], colliders[i]) : (colliders[i], colliders[j]));
                }

            var messages = new List<(string, Collider, Collider)>();
            foreach (var pair in now)
                messages.Add((touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", pair.Item1, pair.Item2));
            foreach (var pair in touching)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2 && pair.Item1.enabled && pair.Item2.enabled
                    && pair.Item1.gameObject.activeInHierarchy && pair.Item2.gameObject.activeInHierarchy)
                    messages.Add(("OnTriggerExit", pair.Item1, pair.Item2));
            touching.Clear();
            touching.UnionWith(now);

            foreach (var (name, a, b) in messages)
            {
                Send(name, a, b);
                Send(name, b, a);
            }
        }

        // The message goes to the collider's object and, when the body sits on another object, to the body's object too.
        private static void Send(string name, Collider self, Collider other)
        {
            if (!self || !other) return;
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            go.SendMessage(name, other, SendMessageOptions.DontRequireReceiver);
            if (body && body.gameObject != go && self && other)
                body.gameObject.SendMessage(name, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
