// Stand-in for Unity's math types, camera, physics and particle systems (UnityEngine). No renderer:
// the camera is an orthographic mapping, colliders are spheres, and particles are only their settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => Dot(this, this);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a - b).sqrMagnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Unity's order: about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) => Turn(0f, 1f, 0f, y) * Turn(1f, 0f, 0f, x) * Turn(0f, 0f, 1f, z);

        static Quaternion Turn(float axisX, float axisY, float axisZ, float degrees)
        {
            float half = degrees * Mathf.Deg2Rad / 2f;
            return new Quaternion(axisX * MathF.Sin(half), axisY * MathF.Sin(half), axisZ * MathF.Sin(half), MathF.Cos(half));
        }

        /// <summary>Read back from the rotation matrix of Euler's y * x * z, in degrees from 0 to 360.</summary>
        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f))),
            Degrees(MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y))),
            Degrees(MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z))));

        static float Degrees(float radians) => (radians / Mathf.Deg2Rad + 360f) % 360f;

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 axis = Vector3.Cross(fromDirection, toDirection);
            float w = MathF.Sqrt(fromDirection.sqrMagnitude * toDirection.sqrMagnitude) + Vector3.Dot(fromDirection, toDirection);
            float length = MathF.Sqrt(axis.sqrMagnitude + w * w);
            return new Quaternion(axis.x / length, axis.y / length, axis.z / length, w / length);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var axis = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 twice = Vector3.Cross(axis, point) * 2f;
            return point + twice * rotation.w + Vector3.Cross(axis, twice);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 max => center + extents;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;

        public static float Sin(float f) => MathF.Sin(f);

        public static float Cos(float f) => MathF.Cos(f);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>
        /// Unity's Random.value can return 1.0, but NextDouble stays below 1, so in this stub
        /// value, and float Range built on it, never reach their upper end.
        /// </summary>
        public static float value => (float)generator.NextDouble();

        public static float Range(float min, float max) => min + value * (max - min);

        /// <summary>As in Unity, max is left out; with min above max the result is above max, up to min.</summary>
        public static int Range(int min, int max) => min <= max ? generator.Next(min, max) : generator.Next(max + 1, min + 1);
    }

    /// <summary>An orthographic camera looking along +z: the screen's height spans twice orthographicSize.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault();

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        /// <summary>
        /// Unity's ScreenToWorldPoint also applies the camera's rotation and viewport rect. This
        /// stub only offsets from the camera's position, so it matches Unity only for an unrotated
        /// camera that covers the whole screen.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position
            + new Vector3((position.x - Screen.width / 2f) * UnitsPerPixel, (position.y - Screen.height / 2f) * UnitsPerPixel, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return new Vector3(offset.x / UnitsPerPixel + Screen.width / 2f, offset.y / UnitsPerPixel + Screen.height / 2f, offset.z);
        }

        /// <summary>
        /// The ray always points along +z here, whereas Unity's orthographic ray points along the
        /// camera's forward direction.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public bool isTrigger;

        public Bounds bounds => new Bounds(transform.position + center, new Vector3(radius, radius, radius) * 2f);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;

        /// <summary>Unity's default force mode: the force acts for one fixed step of 0.02 s on a mass of 1.</summary>
        public void AddForce(Vector3 force) => velocity += force * 0.02f;
    }

    public static class Physics
    {
        internal static readonly HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        static List<SphereCollider> Spheres() => Engine.Live().SelectMany(o => o.components.OfType<SphereCollider>()).ToList();

        /// <summary>The nearest sphere that the ray enters ahead of its origin, triggers included.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (SphereCollider sphere in Spheres())
            {
                Vector3 toCenter = sphere.bounds.center - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction);
                // NaN where the ray passes the sphere by, and NaN fails both comparisons.
                float entry = along - MathF.Sqrt(sphere.radius * sphere.radius - toCenter.sqrMagnitude + along * along);
                if (entry >= 0f && entry < nearest)
                {
                    nearest = entry;
                    hitInfo.collider = sphere;
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Moves each rigidbody by its velocity, then sends OnTriggerEnter to both objects of each new overlap with a trigger.</summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody body in Engine.Live().SelectMany(o => o.components.OfType<Rigidbody>()))
            {
                body.transform.position += body.velocity * deltaTime;
            }
            List<SphereCollider> spheres = Spheres();
            foreach (SphereCollider a in spheres)
            {
                foreach (SphereCollider b in spheres.Skip(spheres.IndexOf(a) + 1))
                {
                    // Unity sends trigger messages only when at least one of the two objects has a
                    // Rigidbody, and it also sends OnTriggerStay and OnTriggerExit. This stub
                    // pairs any two spheres where one is a trigger, needs no Rigidbody, and sends
                    // only OnTriggerEnter.
                    if (a == null || b == null || !(a.isTrigger || b.isTrigger) || Vector3.Distance(a.bounds.center, b.bounds.center) >= a.radius + b.radius)
                    {
                        touching.Remove((a, b));
                    }
                    else if (touching.Add((a, b)))
                    {
                        // Both hear of it, even when the first one's handler destroys the second.
                        TriggerEnter(a, b);
                        TriggerEnter(b, a);
                    }
                }
            }
        }

        static void TriggerEnter(Collider self, Collider other)
        {
            foreach (MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Send("OnTriggerEnter", other);
            }
        }
    }

    public class ParticleSystem : Component
    {
        public EmissionModule emission = new EmissionModule();
        public MainModule main = new MainModule();

        /// <summary>Nothing is drawn here, so there is no emission to stop.</summary>
        public void Stop()
        {
        }

        public class EmissionModule
        {
            public bool enabled;
        }

        public class MainModule
        {
            public MinMaxCurve startLifetime;
        }

        public struct MinMaxCurve
        {
            public float constant;
        }
    }
}
