// Stand-in for the Unity engine, which no registry serves: what the mod calls, and members marked
// "host" that set a scene up.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => default;
        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
        {
            float length = (float)Math.Sqrt(Dot(vector, vector));
            return length > maxLength ? vector * (maxLength / length) : vector;
        }

        /// <summary>
        /// Here t is not clamped, unlike Unity's Vector3.Lerp, which clamps it to 0..1, so a t
        /// above 1 overshoots b.
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion rotated = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(rotated.x, rotated.y, rotated.z);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Max(0, Math.Min(1, value));
    }

    public static class Time
    {
        /// <summary>
        /// A plain writable field here, unlike Unity, where Time.deltaTime is read-only and set by
        /// the engine.
        /// </summary>
        public static float deltaTime;
    }

    public sealed class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
    }

    public sealed class Camera
    {
        /// <summary>
        /// A settable field here, unlike Unity, where Camera.main is a read-only property that
        /// finds the camera tagged MainCamera.
        /// </summary>
        public static Camera main;

        public Transform transform { get; } = new Transform();
    }

    public sealed class Rigidbody
    {
        public string name;
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;

        // host
        public Vector3 position;

        public Vector3 worldCenterOfMass => position;
    }

    public struct RaycastHit
    {
        public Rigidbody rigidbody;
    }

    public enum QueryTriggerInteraction
    {
        Ignore
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -1;

        // host
        public static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        // Bodies are spheres; one that the cast starts inside is missed.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // layerMask and queryTriggerInteraction are ignored here, unlike Unity, which skips
            // layers outside the mask and, with Ignore, triggers.
            hitInfo = default;
            float nearest = maxDistance;
            foreach (Rigidbody body in bodies)
            {
                Vector3 offset = origin - body.position;
                float along = Vector3.Dot(offset, direction);
                float reach = 0.5f + radius;
                float discriminant = along * along - Vector3.Dot(offset, offset) + reach * reach;
                float distance = -along - (float)Math.Sqrt(discriminant);
                if (discriminant >= 0 && distance >= 0 && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo.rigidbody = body;
                }
            }

            return hitInfo.rigidbody != null;
        }

        // host
        public static void Simulate(float step)
        {
            // Only velocity and a fixed 9.81 gravity are integrated here, with no collisions or
            // rotation, unlike Unity's Physics.Simulate.
            foreach (Rigidbody body in bodies)
            {
                if (!body.isKinematic)
                {
                    body.velocity.y -= body.useGravity ? 9.81f * step : 0;
                    body.position = body.position + body.velocity * step;
                }
            }
        }
    }
}

namespace UnityEngine.XR
{
    public enum XRNode
    {
        RightHand
    }

    public sealed class InputFeatureUsage<T>
    {
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> triggerButton = new InputFeatureUsage<bool>();
        public static readonly InputFeatureUsage<bool> gripButton = new InputFeatureUsage<bool>();
        public static readonly InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>();
        public static readonly InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>();
    }

    // A struct, so an unset field is an invalid device.
    public struct InputDevice
    {
        private readonly Dictionary<object, object> _values;

        internal InputDevice(Dictionary<object, object> values) => _values = values;

        public bool isValid => _values != null && InputDevices.pluggedIn.ContainsValue(_values);

        public bool TryGetFeatureValue<T>(InputFeatureUsage<T> usage, out T value)
        {
            value = default;
            if (!isValid || !_values.TryGetValue(usage, out object stored))
            {
                return false;
            }

            value = (T)stored;
            return true;
        }
    }

    public static class InputDevices
    {
        // host: the feature values of each plugged-in controller.
        public static readonly Dictionary<XRNode, Dictionary<object, object>> pluggedIn = new Dictionary<XRNode, Dictionary<object, object>>();

        public static InputDevice GetDeviceAtXRNode(XRNode node) =>
            pluggedIn.TryGetValue(node, out Dictionary<object, object> values) ? new InputDevice(values) : default;
    }
}
