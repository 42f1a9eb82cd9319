// Stand-in for Unity's physics: real ray and sphere casts against enabled box colliders in world space; no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // Distance along the ray to this collider grown by radius, or -1.
        internal virtual float Cast(Ray ray, float radius, out Vector3 normal) { normal = Vector3.zero; return -1; }

        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            Vector3 n = Vector3.zero;
            float t = enabled ? Cast(ray, 0, out n) : -1;
            if (t < 0 || t > maxDistance) return false;
            hit = new RaycastHit { collider = this, point = ray.GetPoint(t), normal = n, distance = t };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The box is tested in its own space.
        internal override float Cast(Ray ray, float radius, out Vector3 normal)
        {
            Vector3 e = size * 0.5f, lo = transform.InverseTransformPoint(ray.origin) - center, ld = transform.InverseTransformVector(ray.direction), s = transform.lossyScale;
            float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z };
            float[] x = { e.x + radius / Mathf.Abs(s.x), e.y + radius / Mathf.Abs(s.y), e.z + radius / Mathf.Abs(s.z) };
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (Mathf.Abs(o[i]) > x[i]) tMax = -1; continue; }
                float t1 = (-x[i] - o[i]) / d[i], t2 = (x[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
            }
            float sign = d[axis] > 0 ? -1 : 1;
            normal = transform.TransformDirection(axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign));
            return tMin <= tMax && tMin >= 0 ? tMin : -1;
        }
    }

    public static class Physics
    {
        static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            var l = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
            {
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                Vector3 n;
                float t = c.Cast(ray, radius, out n);
                if (t >= 0 && t <= maxDistance) l.Add(new RaycastHit { collider = c, point = ray.GetPoint(t), normal = n, distance = t });
            }
            l.Sort((a, b) => a.distance.CompareTo(b.distance));
            return l.ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -5) { return Cast(ray, 0, maxDistance, layerMask); }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = -5) { return Cast(ray, radius, maxDistance, layerMask); }
    }
}
