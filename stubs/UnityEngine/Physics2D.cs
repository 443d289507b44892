// Stand-in for the engine's 2D physics, kept plain: bodies move under gravity each fixed step,
// dynamic bodies are pushed out of the solid colliders they overlap (shapes resolved as
// unrotated boxes) and slowed by the friction of what they rest on, joints hold their bodies,
// and trigger and collision messages go to both
// objects. Queries (raycast, overlaps, box cast) hit triggers, as the engine does by default.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Simulates 2D physics with static lists that components join through Attach and leave through
    /// Detach. Queries filter those lists by layer mask and InPhysics, then sort hits by distance.
    /// Each fixed Step integrates the bodies, applies joints, runs four push-out passes over the
    /// solid colliders, applies friction to the bodies found resting on something, and then
    /// compares this step's overlapping pairs with the last step's to send Enter and Exit messages.
    /// SendExits ends the contacts of removed colliders ahead of that comparison.
    /// </summary>
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum ForceMode2D { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public float mass = 1f;
        public float gravityScale = 1f;
        public float linearDamping;
        public Vector2 linearVelocity;
        /// <summary>
        /// The step never reads angularVelocity or turns a body, so FreezeRotation in the
        /// constraints has no effect here, unlike Unity, which rotates dynamic bodies by their
        /// angular velocity.
        /// </summary>
        public float angularVelocity;
        public RigidbodyConstraints2D constraints;

        [NonSerialized] internal Vector2 _force;
        [NonSerialized] internal Vector2? _moveTarget;
        [NonSerialized] internal Vector2 _stepVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) linearVelocity += force / mass;
            else _force += force;
        }

        /// <summary>The body reaches the position during the next fixed step.</summary>
        public void MovePosition(Vector2 position) => _moveTarget = position;

        /// <summary>
        /// Sleep and WakeUp do nothing in this stub, and bodies never sleep; in Unity, Sleep stops
        /// simulating the body until it is woken or disturbed.
        /// </summary>
        public void Sleep() { }
        public void WakeUp() { }

        internal bool InPhysics => !_destroyed && simulated && IsLive && !gameObject.IsAsset;
    }

    /// <summary>Surface friction; a collider without one has the engine's default of 0.4.</summary>
    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        internal float Friction => sharedMaterial ? sharedMaterial.friction : 0.4f;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        public Bounds bounds
        {
            get
            {
                GetBox(out Vector2 min, out Vector2 max);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal Vector2 Center => transform.TransformPoint(offset);
        internal Vector2 Scale => new Vector2(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));

        /// <summary>The axis-aligned box the shape occupies, rotation ignored.</summary>
        internal abstract void GetBox(out Vector2 min, out Vector2 max);

        /// <summary>The point itself when inside, else the nearest point on the shape.</summary>
        public virtual Vector2 ClosestPoint(Vector2 position)
        {
            GetBox(out Vector2 min, out Vector2 max);
            return new Vector2(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y));
        }

        /// <summary>Distance along the ray to the shape, 0 when the origin is inside.</summary>
        internal virtual bool Cast(Vector2 origin, Vector2 dir, float maxDistance, Vector2 grow, out float distance, out Vector2 normal)
        {
            GetBox(out Vector2 min, out Vector2 max);
            return Physics2D.RayBox(origin, dir, maxDistance, min - grow, max + grow, out distance, out normal);
        }

        internal bool InPhysics
        {
            get
            {
                if (_destroyed || !IsLive || gameObject.IsAsset) return false;
                var rb = attachedRigidbody;
                return rb == null || rb.simulated;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector2 half = size * Scale * 0.5f;
            min = Center - half;
            max = Center + half;
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector2 half = size * Scale * 0.5f;
            min = Center - half;
            max = Center + half;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius => radius * Math.Max(Scale.x, Scale.y);

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector2 r = new Vector2(WorldRadius, WorldRadius);
            min = Center - r;
            max = Center + r;
        }

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 d = position - Center;
            return d.magnitude <= WorldRadius ? position : Center + d.normalized * WorldRadius;
        }

        internal override bool Cast(Vector2 origin, Vector2 dir, float maxDistance, Vector2 grow, out float distance, out Vector2 normal)
        {
            if (grow != Vector2.zero) return base.Cast(origin, dir, maxDistance, grow, out distance, out normal);
            distance = 0f;
            normal = -dir;
            Vector2 m = origin - Center;
            float r = WorldRadius;
            float c = Vector2.Dot(m, m) - r * r;
            if (c <= 0f) return true;
            float b = Vector2.Dot(m, dir);
            float disc = b * b - c;
            if (b > 0f || disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            normal = (origin + dir * distance - Center).normalized;
            return distance <= maxDistance;
        }
    }

    public abstract class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }

    /// <summary>Keeps the connected body at the offset it had when the joint was enabled.</summary>
    public class FixedJoint2D : Joint2D
    {
        [NonSerialized] internal Vector2 _offset;
        [NonSerialized] internal Rigidbody2D _captured;
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
    }

    /// <summary>Holds the body's anchor at its distance from the connected body's anchor.</summary>
    public class HingeJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        /// <summary>
        /// useMotor and motor are stored but never read by the step, so a hinge here never drives
        /// its body, unlike Unity, where an enabled motor turns the joint at motorSpeed.
        /// </summary>
        public bool useMotor;
        public JointMotor2D motor;

        [NonSerialized] internal bool _configured;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private const float ContactMargin = 0.02f;
        private static readonly List<Collider2D> _colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static readonly List<Joint2D> _joints = new List<Joint2D>();
        private static HashSet<(Collider2D, Collider2D)> _triggerPairs = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> _collisionPairs = new HashSet<(Collider2D, Collider2D)>();

        internal static void Attach(Component c)
        {
            if (c is Collider2D col) _colliders.Add(col);
            if (c is Rigidbody2D rb) _bodies.Add(rb);
            if (c is Joint2D j) _joints.Add(j);
        }

        internal static void Detach(Component c)
        {
            if (c is Collider2D col) _colliders.Remove(col);
            if (c is Rigidbody2D rb) _bodies.Remove(rb);
            if (c is Joint2D j) _joints.Remove(j);
        }

        internal static void Clear()
        {
            _colliders.Clear();
            _bodies.Clear();
            _joints.Clear();
            _triggerPairs.Clear();
            _collisionPairs.Clear();
            gravity = new Vector2(0f, -9.81f);
        }

        // ---- queries ----

        private static IEnumerable<Collider2D> Candidates(int layerMask) =>
            _colliders.Where(c => c.InPhysics && ((1 << c.gameObject.layer) & layerMask) != 0).ToList();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, Vector2.zero, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default;
        }

        /// <summary>
        /// The angle is ignored and the box is swept unrotated, unlike Unity, which rotates the
        /// cast box by angle degrees.
        /// </summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, size * 0.5f, direction, distance, layerMask);
        }

        private static RaycastHit2D[] Cast(Vector2 origin, Vector2 halfSize, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Candidates(layerMask))
            {
                if (c.Cast(origin, dir, distance, halfSize, out float d, out Vector2 n))
                {
                    hits.Add(new RaycastHit2D { collider = c, distance = d, normal = n, point = origin + dir * d });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Candidates(layerMask).Where(c => (c.ClosestPoint(point) - point).sqrMagnitude <= radius * radius).ToArray();
        }

        /// <summary>
        /// The angle is ignored and the box is tested unrotated, unlike Unity, which rotates the
        /// query box by angle degrees.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Vector2 min = point - size * 0.5f, max = point + size * 0.5f;
            return Candidates(layerMask).FirstOrDefault(c => BoxesOverlap(c, min, max, 0f));
        }

        internal static bool RayBox(Vector2 origin, Vector2 dir, float maxDistance, Vector2 min, Vector2 max, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = -dir;
            if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y) return true;
            float tMin = 0f, tMax = maxDistance;
            Vector2 enterNormal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    enterNormal = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            normal = enterNormal;
            return true;
        }

        private static bool BoxesOverlap(Collider2D c, Vector2 min, Vector2 max, float margin)
        {
            c.GetBox(out Vector2 cMin, out Vector2 cMax);
            return cMin.x <= max.x + margin && cMax.x >= min.x - margin && cMin.y <= max.y + margin && cMax.y >= min.y - margin;
        }

        private static bool ShapesOverlap(Collider2D a, Collider2D b, float margin)
        {
            if (a is CircleCollider2D ca) return (b.ClosestPoint(ca.Center) - ca.Center).magnitude <= ca.WorldRadius + margin;
            if (b is CircleCollider2D cb) return (a.ClosestPoint(cb.Center) - cb.Center).magnitude <= cb.WorldRadius + margin;
            a.GetBox(out Vector2 min, out Vector2 max);
            return BoxesOverlap(b, min, max, margin);
        }

        // ---- simulation ----

        internal static void Step(float dt)
        {
            var bodies = _bodies.Where(b => b.InPhysics).ToList();
            ConnectFixedJoints();
            foreach (var rb in bodies)
            {
                rb._stepVelocity = rb.linearVelocity;
                if (rb._moveTarget.HasValue)
                {
                    // A move is not affected by gravity or drag, and a body keeps its own velocity.
                    rb._stepVelocity = (rb._moveTarget.Value - rb.position) / dt;
                    rb.position = rb._moveTarget.Value;
                }
                else if (rb.bodyType == RigidbodyType2D.Dynamic)
                {
                    rb.linearVelocity += (gravity * rb.gravityScale + rb._force / rb.mass) * dt;
                    rb.linearVelocity *= 1f / (1f + dt * rb.linearDamping);
                    if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
                    if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0f);
                    rb._stepVelocity = rb.linearVelocity;
                    rb.position += rb.linearVelocity * dt;
                }
                else if (rb.bodyType == RigidbodyType2D.Kinematic)
                {
                    rb.position += rb.linearVelocity * dt;
                }
                rb._force = Vector2.zero;
                rb._moveTarget = null;
            }

            ApplyJoints();
            var solids = _colliders.Where(c => c.InPhysics && !c.isTrigger).ToList();
            var supports = new Dictionary<Rigidbody2D, Collider2D>();
            for (int i = 0; i < 4; i++) Resolve(solids, supports);
            ApplyFriction(supports, dt);
            PullFixedJointOwners();
            SendContacts();
        }

        /// <summary>A fixed joint keeps the gap its bodies had when it was connected, before they move.</summary>
        private static void ConnectFixedJoints()
        {
            foreach (var joint in _joints.OfType<FixedJoint2D>())
            {
                var rb = joint.GetComponent<Rigidbody2D>();
                var other = joint.connectedBody;
                if (!joint.IsLive || other == null) joint._captured = null;
                else if (joint._captured != other && rb != null)
                {
                    joint._captured = other;
                    joint._offset = other.position - rb.position;
                }
            }
        }

        /// <summary>Bodies held together by a fixed joint do not collide with each other.</summary>
        private static bool Joined(Rigidbody2D a, Rigidbody2D b) =>
            _joints.OfType<FixedJoint2D>().Any(j => j._captured != null && j.IsLive && ((j._captured == a && j.GetComponent<Rigidbody2D>() == b) || (j._captured == b && j.GetComponent<Rigidbody2D>() == a)));

        private static void ApplyJoints()
        {
            foreach (var joint in _joints.ToList())
            {
                var rb = joint.GetComponent<Rigidbody2D>();
                if (!joint.IsLive || joint._destroyed || rb == null || !rb.InPhysics) continue;
                if (joint is FixedJoint2D fixedJoint)
                {
                    var other = fixedJoint._captured;
                    if (other == null || !other.InPhysics) continue;
                    other.position = rb.position + fixedJoint._offset;
                    other.linearVelocity = rb.linearVelocity;
                }
                else if (joint is HingeJoint2D hinge)
                {
                    Vector2 anchorOffset = (Vector2)hinge.transform.TransformPoint(hinge.anchor) - rb.position;
                    Vector2 pivot;
                    if (hinge.connectedBody != null) pivot = hinge.connectedBody.transform.TransformPoint(hinge.connectedAnchor);
                    else
                    {
                        if (hinge.autoConfigureConnectedAnchor && !hinge._configured) hinge.connectedAnchor = rb.position + anchorOffset;
                        pivot = hinge.connectedAnchor;
                    }
                    hinge._configured = true;
                    float length = anchorOffset.magnitude;
                    Vector2 fromPivot = rb.position - pivot;
                    Vector2 radial = fromPivot.magnitude > 1e-5f ? fromPivot.normalized : Vector2.down;
                    rb.position = pivot + radial * length;
                    rb.linearVelocity -= radial * Vector2.Dot(rb.linearVelocity, radial);
                }
            }
        }

        private static void PullFixedJointOwners()
        {
            foreach (var joint in _joints.OfType<FixedJoint2D>())
            {
                var rb = joint.GetComponent<Rigidbody2D>();
                var other = joint.connectedBody;
                if (!joint.IsLive || rb == null || other == null || joint._captured != other) continue;
                float blockedX = (other.position - rb.position - joint._offset).x;
                if (Math.Abs(blockedX) > 1e-4f) rb.position += new Vector2(blockedX, 0f);
            }
        }

        private static void Resolve(List<Collider2D> solids, Dictionary<Rigidbody2D, Collider2D> supports)
        {
            for (int i = 0; i < solids.Count; i++)
            {
                for (int j = i + 1; j < solids.Count; j++)
                {
                    var a = solids[i];
                    var b = solids[j];
                    var ra = a.attachedRigidbody;
                    var rb = b.attachedRigidbody;
                    if (ra == rb && ra != null) continue;
                    bool aMoves = ra != null && ra.bodyType == RigidbodyType2D.Dynamic;
                    bool bMoves = rb != null && rb.bodyType == RigidbodyType2D.Dynamic;
                    if (!aMoves && !bMoves || aMoves && bMoves && Joined(ra, rb)) continue;
                    if (!Penetration(a, b, out Vector2 push)) continue;
                    float share = aMoves && bMoves ? rb.mass / (ra.mass + rb.mass) : (aMoves ? 1f : 0f);
                    if (aMoves) ra.position += push * share;
                    if (bMoves) rb.position -= push * (1f - share);
                    // The speed into the contact is taken off both bodies, shared by mass as the move is.
                    Vector2 normal = push.normalized;
                    float into = Vector2.Dot((aMoves ? ra.linearVelocity : Vector2.zero) - (bMoves ? rb.linearVelocity : Vector2.zero), normal);
                    if (into < 0f && aMoves) ra.linearVelocity -= normal * (into * share);
                    if (into < 0f && bMoves) rb.linearVelocity += normal * (into * (1f - share));
                    if (aMoves && push.y > 0f) supports[ra] = b;
                    if (bMoves && push.y < 0f) supports[rb] = a;
                }
            }
        }

        /// <summary>
        /// A body resting on a surface loses sliding speed relative to it at friction times
        /// gravity, the two frictions mixed as their geometric mean.
        /// </summary>
        private static void ApplyFriction(Dictionary<Rigidbody2D, Collider2D> supports, float dt)
        {
            var held = new HashSet<Rigidbody2D>(_joints.OfType<FixedJoint2D>().Where(j => j.IsLive && j._captured != null).Select(j => j._captured));
            foreach (var pair in supports)
            {
                var body = pair.Key;
                if (held.Contains(body)) continue;
                var support = pair.Value;
                var own = body.GetComponentInChildren<Collider2D>();
                float friction = (float)Math.Sqrt(support.Friction * (own ? own.Friction : 0.4f));
                float supportX = support.attachedRigidbody ? support.attachedRigidbody._stepVelocity.x : 0f;
                float slide = Mathf.MoveTowards(body.linearVelocity.x - supportX, 0f, friction * Math.Abs(gravity.y) * body.gravityScale * dt);
                body.linearVelocity = new Vector2(supportX + slide, body.linearVelocity.y);
            }
        }

        /// <summary>The smallest move of a out of b, pointing from b toward a.</summary>
        private static bool Penetration(Collider2D a, Collider2D b, out Vector2 push)
        {
            push = Vector2.zero;
            a.GetBox(out Vector2 aMin, out Vector2 aMax);
            b.GetBox(out Vector2 bMin, out Vector2 bMax);
            float overlapX = Math.Min(aMax.x, bMax.x) - Math.Max(aMin.x, bMin.x);
            float overlapY = Math.Min(aMax.y, bMax.y) - Math.Max(aMin.y, bMin.y);
            if (overlapX <= 1e-5f || overlapY <= 1e-5f) return false;
            Vector2 delta = (aMin + aMax) * 0.5f - (bMin + bMax) * 0.5f;
            if (overlapX < overlapY) push = new Vector2(delta.x >= 0f ? overlapX : -overlapX, 0f);
            else push = new Vector2(0f, delta.y >= 0f ? overlapY : -overlapY);
            return true;
        }

        private static void SendContacts()
        {
            var live = _colliders.Where(c => c.InPhysics).ToList();
            var triggers = new HashSet<(Collider2D, Collider2D)>();
            var collisions = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    var ra = a.attachedRigidbody;
                    var rb = b.attachedRigidbody;
                    if (ra == rb && ra != null || ra != null && rb != null && Joined(ra, rb)) continue;
                    bool anyDynamic = (ra != null && ra.bodyType == RigidbodyType2D.Dynamic) || (rb != null && rb.bodyType == RigidbodyType2D.Dynamic);
                    if (!anyDynamic) continue;
                    var key = a._id < b._id ? (a, b) : (b, a);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (ShapesOverlap(a, b, 0f)) triggers.Add(key);
                    }
                    else if (ShapesOverlap(a, b, ContactMargin)) collisions.Add(key);
                }
            }

            // Only Enter and Exit messages are sent; unlike Unity, OnTriggerStay2D and
            // OnCollisionStay2D are never sent for a pair that stays in contact from one step to
            // the next.
            var oldTriggers = _triggerPairs;
            var oldCollisions = _collisionPairs;
            _triggerPairs = triggers;
            _collisionPairs = collisions;
            foreach (var pair in oldTriggers.Where(p => !triggers.Contains(p)).ToList()) SendTrigger("OnTriggerExit2D", pair);
            foreach (var pair in oldCollisions.Where(p => !collisions.Contains(p)).ToList()) SendCollision("OnCollisionExit2D", pair);
            foreach (var pair in triggers.Where(p => !oldTriggers.Contains(p)).ToList()) SendTrigger("OnTriggerEnter2D", pair);
            foreach (var pair in collisions.Where(p => !oldCollisions.Contains(p)).ToList()) SendCollision("OnCollisionEnter2D", pair);
        }

        /// <summary>Contacts of colliders about to be destroyed end now, while both objects are whole.</summary>
        internal static void SendExits(IEnumerable<Component> removed)
        {
            var gone = new HashSet<Collider2D>(removed.OfType<Collider2D>());
            if (gone.Count == 0) return;
            foreach (var pair in _triggerPairs.Where(p => gone.Contains(p.Item1) || gone.Contains(p.Item2)).ToList())
            {
                _triggerPairs.Remove(pair);
                SendTrigger("OnTriggerExit2D", pair);
            }
            foreach (var pair in _collisionPairs.Where(p => gone.Contains(p.Item1) || gone.Contains(p.Item2)).ToList())
            {
                _collisionPairs.Remove(pair);
                SendCollision("OnCollisionExit2D", pair);
            }
        }

        private static void SendTrigger(string message, (Collider2D a, Collider2D b) pair)
        {
            SendTo(pair.a, message, pair.b);
            SendTo(pair.b, message, pair.a);
        }

        private static void SendCollision(string message, (Collider2D a, Collider2D b) pair)
        {
            SendTo(pair.a, message, MakeCollision(pair.a, pair.b));
            SendTo(pair.b, message, MakeCollision(pair.b, pair.a));
        }

        /// <summary>The collision as the receiver sees it; the normal points from the other toward it.</summary>
        private static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            self.GetBox(out Vector2 sMin, out Vector2 sMax);
            other.GetBox(out Vector2 oMin, out Vector2 oMax);
            float gapX = Math.Max(oMin.x - sMax.x, sMin.x - oMax.x);
            float gapY = Math.Max(oMin.y - sMax.y, sMin.y - oMax.y);
            Vector2 delta = (sMin + sMax) * 0.5f - (oMin + oMax) * 0.5f;
            // A bottom level with a top, within the margin, touches it from above, as a rounded capsule bottom does.
            bool level = Math.Abs(sMin.y - oMax.y) <= ContactMargin || Math.Abs(oMin.y - sMax.y) <= ContactMargin;
            Vector2 normal = level || gapY >= gapX ? new Vector2(0f, Math.Sign(delta.y)) : new Vector2(Math.Sign(delta.x), 0f);
            Vector2 point = other.ClosestPoint(self.Center);
            Vector2 selfV = self.attachedRigidbody ? self.attachedRigidbody._stepVelocity : Vector2.zero;
            Vector2 otherV = other.attachedRigidbody ? other.attachedRigidbody._stepVelocity : Vector2.zero;
            return new Collision2D
            {
                collider = other,
                relativeVelocity = otherV - selfV,
                contacts = new[] { new ContactPoint2D { point = point, normal = normal } }
            };
        }

        /// <summary>To the collider's object, and to its body's object when that is another one.</summary>
        private static void SendTo(Collider2D receiver, string message, object arg)
        {
            Engine.SendToObject(receiver.gameObject, message, arg);
            var rb = receiver.attachedRigidbody;
            if (rb != null && rb.gameObject != receiver.gameObject) Engine.SendToObject(rb.gameObject, message, arg);
        }
    }
}
