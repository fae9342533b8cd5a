// Stand-in for Unity's UnityEngine.Collider, SphereCollider, RaycastHit and Physics (the engine is not
// rebuilt): ray casts against sphere colliders, no physics simulation.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return false;
            }
            Vector3 worldCenter = transform.TransformPoint(center);
            Vector3 scale = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            Vector3 direction = ray.direction.normalized;
            Vector3 fromCenter = ray.origin - worldCenter;
            float b = Vector3.Dot(fromCenter, direction);
            float c = Vector3.Dot(fromCenter, fromCenter) - r * r;
            float discriminant = b * b - c;
            // As Unity's, a ray starting inside the collider does not hit it.
            if (c <= 0f || discriminant < 0f)
            {
                return false;
            }
            float distance = -b - Mathf.Sqrt(discriminant);
            if (distance < 0f || distance > maxDistance)
            {
                return false;
            }
            Vector3 point = ray.origin + direction * distance;
            hitInfo = new RaycastHit { point = point, normal = (point - worldCenter).normalized, distance = distance, collider = this };
            return true;
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        // The nearest hit of an enabled collider on an active object whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (GameObject go in GameObject.all)
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0)
                {
                    continue;
                }
                foreach (Collider collider in go.GetComponents<Collider>())
                {
                    RaycastHit hit;
                    if (collider.enabled && collider.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                    {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }
    }
}
