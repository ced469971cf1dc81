// A plain stand-in for the game engine's meshes, physics and camera, not the engine itself:
// raycasts against mesh and box colliders, a character controller that stands on what is below
// it, and a perspective camera on a 1280 x 720 screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];
        internal Vector3 min, max;

        public Vector3[] vertices
        {
            get { return points; }
            set
            {
                points = value;
                min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                max = -min;
                foreach (Vector3 v in value)
                {
                    min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                    max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
                }
            }
        }

        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; } = new int[0];

        // Nothing to compute: the stand-in draws nothing.
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public abstract class Collider : Component
    {
        internal static List<Collider> all = new List<Collider>();

        protected Collider()
        {
            all.Add(this);
        }

        // Casts the ray in the collider's own space; t is the distance along the ray.
        internal bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 o = inverse * (ray.origin - transform.position), d = inverse * ray.direction;
            if (!LocalHit(o, d, maxDistance, out float t, out Vector3 normal)) return false;
            hit.point = ray.origin + ray.direction * t;
            hit.normal = transform.rotation * normal;
            hit.distance = t;
            hit.transform = transform;
            return true;
        }

        internal abstract bool LocalHit(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal);

        // Where the ray enters the box, and along which axis (-1 when it starts inside).
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDistance, out float enter, out int axis)
        {
            enter = 0;
            axis = -1;
            float exit = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    axis = i;
                }
                exit = Math.Min(exit, t2);
                if (enter > exit) return false;
            }
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // Each triangle is hit from the side that Cross(b - a, c - a) faces.
        internal override bool LocalHit(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
        {
            t = maxDistance;
            normal = Vector3.zero;
            Mesh m = sharedMesh;
            if (m == null || !Slab(o, d, m.min, m.max, maxDistance, out _, out _)) return false;
            Vector3[] v = m.vertices;
            int[] ids = m.triangles;
            bool found = false;
            for (int i = 0; i + 2 < ids.Length; i += 3)
            {
                Vector3 a = v[ids[i]], e1 = v[ids[i + 1]] - a, e2 = v[ids[i + 2]] - a;
                Vector3 n = Vector3.Cross(e1, e2);
                if (Vector3.Dot(n, d) >= 0) continue;
                Vector3 p = Vector3.Cross(d, e2), s = o - a;
                float inv = 1 / Vector3.Dot(e1, p);
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) * inv;
                if (w < 0 || u + w > 1) continue;
                float distance = Vector3.Dot(e2, q) * inv;
                if (distance < 0 || distance > t) continue;
                t = distance;
                normal = n.normalized;
                found = true;
            }
            return found;
        }
    }

    // A unit cube around its transform.
    public class BoxCollider : Collider
    {
        internal override bool LocalHit(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 half = Vector3.one * 0.5f;
            if (!Slab(o, d, -half, half, maxDistance, out t, out int axis) || axis < 0) return false;
            float sign = -Math.Sign(d[axis]);
            normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            return true;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in Collider.all)
            {
                if (c.gameObject.live && c.gameObject.activeInHierarchy && c.Hit(ray, maxDistance, out RaycastHit hit))
                {
                    hitInfo = hit;
                    maxDistance = hit.distance;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// A single ray lengthened by the radius replaces Unity's swept sphere, so anything beside
        /// the ray but within the radius is missed.
        /// </summary>
        public static bool SphereCast(Ray ray, float radius, float maxDistance)
        {
            return Raycast(ray, out _, maxDistance + radius);
        }
    }

    // Height 2, its centre at its transform.
    public class CharacterController : Component
    {
        public bool isGrounded { get; private set; }

        /// <summary>
        /// Unlike Unity's capsule sweep, nothing blocks sideways motion: the controller is only set
        /// onto the highest surface below its new spot, keeps falling when that surface is out of
        /// reach, and loses its horizontal step when no collider lies below at all.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 old = transform.position, next = old + motion;
            float top = Math.Max(old.y, next.y) + 1;
            Ray down = new Ray(new Vector3(next.x, top, next.z), Vector3.down);
            // A thousandth more, so that rounding does not lift it off a slope it stands on.
            isGrounded = Physics.Raycast(down, out RaycastHit hit, top - (next.y - 1) + 0.001f);
            if (isGrounded)
            {
                next.y = hit.point.y + 1;
            }
            else if (!Physics.Raycast(down, out hit, float.PositiveInfinity))
            {
                next.x = old.x;
                next.z = old.z;
            }
            transform.position = next;
        }
    }

    public class Camera : Component
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject g in GameObject.all)
                {
                    Camera c = g.GetComponent<Camera>();
                    if (c != null && g.tag == "MainCamera" && g.live && g.activeInHierarchy) return c;
                }
                return null;
            }
        }

        // Vertical field of view 60 degrees; pixel origin bottom left.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float half = Screen.height / 2f, tan = (float)Math.Tan(Math.PI / 6);
            Vector3 d = new Vector3((pos.x - Screen.width / 2f) / half * tan, (pos.y - half) / half * tan, 1);
            return new Ray(transform.position, transform.rotation * d);
        }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }
}
