// Stands in for the engine's physics API (Unity 4): Rigidbody, colliders, Collision, ContactPoint, RaycastHit,
// Physics. No solver: Physics.Step integrates rigidbodies, queries test collider bounds (world AABBs), and
// collisions/triggers are never detected (the caller sends OnTriggerEnter/OnCollisionEnter itself).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        // Asked since the last step: accelerations, velocity changes, moves (applied at the step, as in the engine).
        Vector3 accel, deltaV, angAccel, movePos;
        Quaternion moveRot;
        bool hasMovePos, hasMoveRot;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float m = mass > 0f ? mass : 1f;
            if (mode == ForceMode.Force) accel += force / m;
            else if (mode == ForceMode.Acceleration) accel += force;
            else deltaV += mode == ForceMode.Impulse ? force / m : force;
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
        // The turning part is a plain torque over mass, applied as angular acceleration.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            angAccel += Vector3.Cross(position - transform.position, force) / (mass > 0f ? mass : 1f);
        }
        // Falls off linearly to nothing at the radius (a radius of 0: full force everywhere).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 center = transform.position;
            // Distance is measured from the body's transform position, and the result is a plain
            // force with no turn; Unity measures from the nearest point of the body's colliders
            // and applies the force there, so an off-centre blast can also spin the body.
            float dist = (center - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            Vector3 dir = center - (explosionPosition - Vector3.up * upwardsModifier);
            if (dir.sqrMagnitude < 1e-12f) dir = Vector3.up;
            AddForce(dir.normalized * (explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f)), mode);
        }
        public void MovePosition(Vector3 position) { movePos = position; hasMovePos = true; }
        public void MoveRotation(Quaternion rot) { moveRot = rot; hasMoveRot = true; }

        static Vector3 Freeze(Vector3 v, RigidbodyConstraints c, int shift)
        {
            int bits = (int)c >> shift;
            return new Vector3((bits & 2) != 0 ? 0f : v.x, (bits & 4) != 0 ? 0f : v.y, (bits & 8) != 0 ? 0f : v.z);
        }

        internal void Integrate(float dt)
        {
            Transform t = transform;
            if (hasMovePos) t.position = movePos;
            if (hasMoveRot) t.rotation = moveRot;
            hasMovePos = hasMoveRot = false;
            if (!isKinematic)
            {
                Vector3 v = velocity + deltaV + accel * dt;
                if (useGravity) v += Physics.gravity * dt;
                velocity = v = Freeze(v * Mathf.Clamp01(1f - drag * dt), constraints, 0);
                if (v.sqrMagnitude > 0f) t.position += v * dt;
                Vector3 w = (angularVelocity + angAccel * dt) * Mathf.Clamp01(1f - angularDrag * dt);
                angularVelocity = w = Freeze(w, constraints, 3);
                if (w.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
            }
            accel = deltaV = angAccel = Vector3.zero;
        }
    }

    // Not abstract, so that RequireComponent(typeof(Collider)) adds one: a unit box.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) { Rigidbody rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; }
                return null;
            }
        }
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }
        // The world AABB of the local box through the transform (position, rotation, scale).
        public Bounds bounds
        {
            get
            {
                Vector3 c, s;
                LocalBox(out c, out s);
                Transform t = transform;
                Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;   // 0 x, 1 y, 2 z
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            float d = radius * 2f, h = Mathf.Max(height, d);
            c = center;
            s = new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
        // Not engine API: for the contacts a test sends with OnCollisionEnter.
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider;
        }
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
        public Collision() { }
        // Not engine API: a test builds the collision it sends, naming the other collider.
        public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            this.collider = collider; this.relativeVelocity = relativeVelocity; this.contacts = contacts ?? new ContactPoint[0];
        }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { Rigidbody rb = rigidbody; return rb != null ? rb.transform : collider != null ? collider.transform : null; } }
        public GameObject gameObject { get { Transform t = transform; return t != null ? t.gameObject : null; } }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        // Collisions are never detected here, so there is nothing to ignore.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }

        // Enabled colliders on active objects whose layer is in the mask.
        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Collider c in (Collider[])Object.FindObjectsOfType(typeof(Collider)))
                if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0) yield return c;
        }

        // Slab test against each collider's bounds, nearest hit first; the normal is that of the face entered.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            Vector3 o = ray.origin, d = ray.direction;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds box = c.bounds;
                Vector3 lo = box.min, hi = box.max, n = -d;
                // Starting tmin at 0 means a ray whose origin lies inside a box hits that box at
                // distance 0, with the normal facing back along the ray; Unity does not report
                // colliders that contain the ray's origin.
                float tmin = 0f, tmax = distance;
                for (int i = 0; i < 3 && tmin <= tmax; i++)
                {
                    if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) tmax = -1f; continue; }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i], s = -1f;
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                    if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[i] = s; }
                    tmax = Math.Min(tmax, t2);
                }
                if (tmin <= tmax && tmin < hitInfo.distance)
                    hitInfo = new RaycastHit { point = ray.GetPoint(tmin), normal = n, distance = tmin, collider = c };
            }
            if (hitInfo.collider != null) return true;
            hitInfo = new RaycastHit();
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask)) if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        // Called by the player loop after each FixedUpdate pass: every rigidbody on an active object.
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody))) rb.Integrate(dt);
        }

        // For a clean engine state between runs.
        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
        }
    }
}
