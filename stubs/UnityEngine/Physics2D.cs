// Stand-in for the Unity engine's 2D physics (UnityEngine): plain box colliders, bodies that move
// by their velocity and bounce off solid colliders, collision and trigger messages, and circle
// casts. Two dynamic bodies pass through each other.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// Stored only: the step never turns a body by it, unlike Unity, which rotates the body.
        /// </summary>
        public float angularVelocity;
        public bool isKinematic;
        public float gravityScale = 1f;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// Moves the body at once, while Unity moves it during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 target) { position = target; }

        internal override void OnAttach() { Physics2D._bodies.Add(this); }
        internal override void OnDetach() { Physics2D._bodies.Remove(this); }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>
        /// The nearest body on this object or above it.
        /// </summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        internal bool Live { get { return enabled && !_destroyed && gameObject.activeInHierarchy; } }

        internal virtual void Bounds(out Vector2 min, out Vector2 max)
        {
            min = max = transform.position;
        }

        internal override void OnAttach() { Physics2D._colliders.Add(this); }
        internal override void OnDetach() { Physics2D._colliders.Remove(this); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal override void Bounds(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 centre = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            Vector2 half = new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) * 0.5f;
            min = centre - half;
            max = centre + half;
        }
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Collider2D collider;
    }

    public struct RaycastHit2D
    {
        public Vector2 centroid;
        public Vector2 normal;
        public float distance;
        public Collider2D collider;
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics2D
    {
        internal static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> _colliders = new List<Collider2D>();
        private static HashSet<(Collider2D, Collider2D)> _triggerPairs = new HashSet<(Collider2D, Collider2D)>();
        private static readonly bool[,] _ignoredLayers = new bool[32, 32];
        private const float Gravity = -9.81f;
        private const float MaxMovePerCheck = 0.1f;

        /// <summary>
        /// The layer collision matrix: colliders on these two layers neither touch nor trigger.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            _ignoredLayers[layer1, layer2] = _ignoredLayers[layer2, layer1] = ignore;
        }

        private static bool Ignored(Collider2D a, Collider2D b)
        {
            return _ignoredLayers[a.gameObject.layer, b.gameObject.layer];
        }

        internal static void Clear()
        {
            _bodies.Clear();
            _colliders.Clear();
            _triggerPairs.Clear();
        }

        /// <summary>
        /// Moves every dynamic body, bounces it off the solid colliders it touches, then reports
        /// the trigger overlaps that began this step.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (var body in _bodies.ToArray())
            {
                if (body._destroyed || body.isKinematic || !body.gameObject.activeInHierarchy) continue;
                body.velocity += new Vector2(0, Gravity * body.gravityScale * dt);
                int checks = Math.Max(1, (int)Math.Ceiling(body.velocity.magnitude * dt / MaxMovePerCheck));
                for (int i = 0; i < checks && !body.isKinematic; i++)
                {
                    body.position += body.velocity * (dt / checks);
                    Resolve(body);
                }
            }
            UpdateTriggers();
        }

        private static void Resolve(Rigidbody2D body)
        {
            foreach (var own in _colliders.ToArray())
            {
                if (!own.Live || own.isTrigger || own.attachedRigidbody != body) continue;
                foreach (var other in _colliders.ToArray())
                {
                    if (!own.Live || !other.Live || other.isTrigger || Ignored(own, other)) continue;
                    var otherBody = other.attachedRigidbody;
                    if (otherBody == body || (otherBody != null && !otherBody.isKinematic)) continue;
                    own.Bounds(out var aMin, out var aMax);
                    other.Bounds(out var bMin, out var bMax);
                    float px = Math.Min(aMax.x, bMax.x) - Math.Max(aMin.x, bMin.x);
                    float py = Math.Min(aMax.y, bMax.y) - Math.Max(aMin.y, bMin.y);
                    if (px <= 1e-5f || py <= 1e-5f) continue;
                    // Pushed out along the shallower side; the velocity into that side is reflected.
                    float dx = (aMin.x + aMax.x) - (bMin.x + bMax.x), dy = (aMin.y + aMax.y) - (bMin.y + bMax.y);
                    Vector2 v = body.velocity;
                    // Unity's default physics material has a bounciness of 0, so there the motion
                    // into the surface stops; here that part of the velocity keeps its full speed.
                    if (px < py)
                    {
                        float sign = dx < 0 ? -1 : 1;
                        body.position += new Vector2(sign * px, 0);
                        if (v.x * sign < 0) v.x = -v.x;
                    }
                    else
                    {
                        float sign = dy < 0 ? -1 : 1;
                        body.position += new Vector2(0, sign * py);
                        if (v.y * sign < 0) v.y = -v.y;
                    }
                    body.velocity = v;
                    // Each sub-step that finds an overlap sends this, so one lasting contact can
                    // send it many times. Unity sends it once when contact begins and then sends
                    // OnCollisionStay2D, and no Stay or Exit message is ever sent here.
                    SendBoth(own, other, "OnCollisionEnter2D", true);
                }
            }
        }

        private static void UpdateTriggers()
        {
            var live = _colliders.FindAll(c => c.Live);
            var pairs = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if ((!a.isTrigger && !b.isTrigger) || Ignored(a, b)) continue;
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ra == rb) continue;
                    if (!Overlap(a, b)) continue;
                    pairs.Add((a, b));
                    if (!_triggerPairs.Contains((a, b)) && a.Live && b.Live)
                    {
                        // Only the entering message is sent here: no OnTriggerStay2D or
                        // OnTriggerExit2D follows when a pair stays or parts, as Unity would send.
                        SendBoth(a, b, "OnTriggerEnter2D", false);
                    }
                }
            }
            _triggerPairs = pairs;
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            a.Bounds(out var aMin, out var aMax);
            b.Bounds(out var bMin, out var bMax);
            return Math.Min(aMax.x, bMax.x) - Math.Max(aMin.x, bMin.x) > 1e-5f && Math.Min(aMax.y, bMax.y) - Math.Max(aMin.y, bMin.y) > 1e-5f;
        }

        /// <summary>
        /// A collider's messages go to its own object and to its body's object.
        /// </summary>
        private static void SendBoth(Collider2D a, Collider2D b, string message, bool collision)
        {
            Send(a, b, message, collision);
            Send(b, a, message, collision);
        }

        private static void Send(Collider2D self, Collider2D other, string message, bool collision)
        {
            var otherBody = other.attachedRigidbody;
            object argument = collision
                ? new Collision2D { gameObject = otherBody != null ? otherBody.gameObject : other.gameObject, collider = other }
                : (object)other;
            Engine.SendToObject(self.gameObject, message, argument);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                Engine.SendToObject(body.gameObject, message, argument);
            }
        }

        /// <summary>
        /// Colliders on the mask's layers (triggers included) along the path of a circle, nearest
        /// first; one that the circle already touches is reported at distance 0.
        /// </summary>
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (var c in _colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.Bounds(out var min, out var max);
                // Growing the box by the radius on each side gives it square corners, so near a
                // corner the cast hits sooner than a true circle would, while Unity casts with
                // rounded clearance.
                min -= new Vector2(radius, radius);
                max += new Vector2(radius, radius);
                if (Cast(origin, dir, min, max, out float t, out Vector2 normal) && t <= distance)
                {
                    hits.Add(new RaycastHit2D { centroid = origin + dir * t, normal = normal, distance = t, collider = c });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        private static bool Cast(Vector2 o, Vector2 d, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            const float eps = 1e-4f;
            t = 0;
            normal = Vector2.zero;
            if (o.x >= min.x - eps && o.x <= max.x + eps && o.y >= min.y - eps && o.y <= max.y + eps)
            {
                // Starts touching: the normal is that of the nearest side.
                float left = o.x - min.x, right = max.x - o.x, bottom = o.y - min.y, top = max.y - o.y;
                float least = Math.Min(Math.Min(left, right), Math.Min(bottom, top));
                normal = least == left ? new Vector2(-1, 0) : least == right ? new Vector2(1, 0) : least == bottom ? new Vector2(0, -1) : new Vector2(0, 1);
                return true;
            }
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear)
                {
                    tNear = t1;
                    normal = axis == 0 ? new Vector2(da > 0 ? -1 : 1, 0) : new Vector2(0, da > 0 ? -1 : 1);
                }
                tFar = Math.Min(tFar, t2);
            }
            t = tNear;
            return tNear <= tFar && tNear >= 0;
        }
    }
}
