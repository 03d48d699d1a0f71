// Stand-in for UnityEngine.Camera, Physics and the colliders: a plain perspective (or orthographic)
// projection on a 960x640 screen, and ray casts against box colliders placed by their transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public int cullingMask = -1;
        public Color backgroundColor;
        public Rect rect = new Rect(0, 0, 1, 1);
        public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
        public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
        public float far { get { return farClipPlane; } set { farClipPlane = value; } }
        /// <summary>
        /// Here pixelWidth, pixelHeight, aspect and the screen conversions below use the whole
        /// screen and ignore rect; Unity uses the camera's own pixel rect.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                // Only the object's own active flag is checked, not whether the Camera is enabled
                // or its parents are active; Unity returns the first enabled camera tagged
                // MainCamera.
                var go = Engine.Live().FirstOrDefault(g => g.activeSelf && g.tag == "MainCamera" && g.GetComponent<Camera>() != null);
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
        public static Camera mainCamera { get { return main; } }

        float HalfHeight(float depth) { return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0) h = 1e-6f;
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Ray ViewportPointToRay(Vector3 v)
        {
            if (orthographic)
                return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.forward);
            Vector3 p = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
            return new Ray(transform.position, (p - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Vector2 textureCoord;
        public Rigidbody rigidbody { get { return collider == null ? null : collider.GetComponent<Rigidbody>(); } }
    }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }

    /// <summary>A body moved by its velocity, forces and drag each frame; no collisions.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // The change lands on velocity at once, and Force uses the frame's deltaTime; Unity
            // applies forces at the next physics step over the fixed time step.
            if (mode == ForceMode.Force) velocity += force / mass * Time.deltaTime;
            else if (mode == ForceMode.Acceleration) velocity += force * Time.deltaTime;
            else if (mode == ForceMode.Impulse) velocity += force / mass;
            else velocity += force;
        }
        internal void Step(float dt)
        {
            if (isKinematic || constraints == RigidbodyConstraints.FreezeAll) { velocity = Vector3.zero; return; }
            if (useGravity) velocity += new Vector3(0, -9.81f, 0) * dt;
            velocity *= Mathf.Clamp01(1 - drag * dt);
            transform.position += velocity * dt;
        }
    }

    public class Collider : Component
    {
        internal bool isEnabled = true;
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public bool isTrigger;
        public PhysicMaterial material;
        /// <summary>The hit distance along the ray (its direction of any length), or -1, and the hit point.</summary>
        internal virtual float Intersect(Ray ray, float radius, out Vector3 point) { point = ray.origin; return -1; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
    public class PhysicMaterial : Object { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override float Intersect(Ray ray, float radius, out Vector3 point)
        {
            point = ray.origin;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 s = transform.lossyScale;
            Vector3 pad = new Vector3(radius / Mathf.Max(Mathf.Abs(s.x), 1e-6f), radius / Mathf.Max(Mathf.Abs(s.y), 1e-6f), radius / Mathf.Max(Mathf.Abs(s.z), 1e-6f));
            Vector3 min = center - size * 0.5f - pad, max = center + size * 0.5f + pad;
            // Because tmin starts at 0, a ray that begins inside the box hits it at distance 0;
            // Unity's Raycast does not report a collider the ray starts inside.
            float tmin = 0, tmax = float.PositiveInfinity, face = 0;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Mathf.Abs(di) < 1e-9f) { if (oi < min[i] || oi > max[i]) return -1; continue; }
                float t1 = (min[i] - oi) / di, t2 = (max[i] - oi) / di;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin) { tmin = t1; axis = i; face = di > 0 ? min[i] : max[i]; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            // The hit lies on the face it enters, as a physics engine gives it.
            Vector3 local = o + d * tmin;
            if (axis >= 0) local[axis] = face;
            point = transform.TransformPoint(local);
            return tmin;
        }
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
    }
    /// <summary>
    /// These keep the base Intersect, which gives -1, so ray and sphere casts never hit them here,
    /// unlike Unity.
    /// </summary>
    public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
    public class MeshCollider : Collider { }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        static IEnumerable<RaycastHit> Hits(Ray ray, float distance, int mask, float radius)
        {
            var tap = Engine.TapTarget;
            Collider own = Engine.Tappable(tap);
            // While the tap target is tappable, any cast whose mask holds its layer gives that
            // object alone at distance 0, whatever the ray; Unity would test the ray against the
            // scene.
            if (own != null && (mask & (1 << tap.layer)) != 0)
            {
                yield return new RaycastHit { collider = own, point = tap.transform.position, distance = 0, normal = -ray.direction };
                yield break;
            }
            Vector3 dir = ray.direction.normalized;
            foreach (var go in Engine.Live().Where(g => g.activeSelf && (mask & (1 << g.layer)) != 0).ToArray())
                foreach (var c in go.components.OfType<Collider>().ToArray())
                {
                    if (!c.isEnabled || c.destroyed) continue;
                    Vector3 point;
                    float t = c.Intersect(new Ray(ray.origin, dir), radius, out point);
                    if (t < 0 || t > distance) continue;
                    yield return new RaycastHit { collider = c, point = point, distance = t, normal = -dir };
                }
        }
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
        {
            var hits = Hits(ray, distance, layerMask, 0).OrderBy(h => h.distance).ToList();
            hit = hits.FirstOrDefault();
            return hits.Count > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(new Ray(origin, direction), out hit); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { return Raycast(new Ray(origin, direction), out hit, distance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hit, distance, layerMask); }
        public static bool Raycast(Ray ray, float distance, int layerMask) { RaycastHit h; return Raycast(ray, out h, distance, layerMask); }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance, int layerMask) { return Hits(ray, distance, layerMask, radius).ToArray(); }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance) { return SphereCastAll(ray, radius, distance, DefaultRaycastLayers); }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius) { return SphereCastAll(ray, radius, float.PositiveInfinity, DefaultRaycastLayers); }
    }
}
