// Stand-in for the engine's Rigidbody, joints and their enums (UnityEngine), written for this project:
// only what src/ calls. Nothing is simulated: forces change the recorded velocity, which tests can read.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        // A kinematic body takes no forces; frozen position axes keep their velocity.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            Vector3 change;
            switch (mode)
            {
                case ForceMode.Impulse: change = force / mass; break;
                case ForceMode.VelocityChange: change = force; break;
                case ForceMode.Acceleration: change = force * Time.deltaTime; break;
                default: change = force * Time.deltaTime / mass; break;
            }
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) change.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) change.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) change.z = 0f;
            velocity += change;
        }

        // A force away from the explosion (lowered by upwardsModifier for the direction), fading to
        // nothing at explosionRadius; a radius of 0 reaches everywhere at full force.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            Vector3 position = transform.position;
            float distance = Vector3.Distance(position, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(direction * (explosionForce * falloff), ForceMode.Force);
        }

        public void MovePosition(Vector3 position) { transform.position = position; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool enablePreprocessing { get; set; } = true;
    }

    public class CharacterJoint : Joint { }
}
