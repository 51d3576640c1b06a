// Plain stand-ins for Unity's 2D bodies (Rigidbody2D, ConstantForce2D, PhysicsMaterial2D). A body keeps its state;
// on each fixed step (see Physics2D) its forces change its velocity, its drag slows it and it moves by its velocity;
// a dynamic body is then pushed out of the solid colliders it has run into and bounces off them (Push). No gravity.
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
        public float mass = 1f;
        public bool isKinematic;
        public bool freezeRotation;
        public PhysicsMaterial2D sharedMaterial;
        [NonSerialized] private Vector2 _force;
        [NonSerialized] private Vector2? _moveTo;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        /// <summary>An impulse changes the velocity at once; a force acts over the next fixed step. A kinematic body ignores both.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (isKinematic)
                return;
            if (mode == ForceMode2D.Impulse)
                velocity += force / mass;
            else
                _force += force;
        }

        /// <summary>The body goes to the position on the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            _moveTo = position;
        }

        public void WakeUp() { }

        internal void Step(float dt)
        {
            if (_moveTo.HasValue)
                position = _moveTo.Value;
            else
            {
                if (!isKinematic)
                {
                    ConstantForce2D constant = GetComponent<ConstantForce2D>();
                    if (constant != null && constant.enabled)
                        _force += constant.force;
                    velocity = (velocity + _force / mass * dt) / (1f + dt * drag);
                }
                position += velocity * dt;
            }
            _moveTo = null;
            _force = Vector2.zero;
        }

        /// <summary>A solid contact's response: the body moves out by the depth along the unit normal, and the part of its
        /// velocity against the normal turns back, scaled by the bounciness (0 stops it, 1 keeps its speed).</summary>
        internal void Push(Vector2 normal, float depth, float bounciness)
        {
            position += normal * depth;
            float into = Vector2.Dot(velocity, normal);
            if (into < 0f)
                velocity -= (1f + bounciness) * into * normal;
        }
    }

    public sealed class ConstantForce2D : Behaviour
    {
        public Vector2 force;
    }

    /// <summary>How much a collider bounces: a body keeps that part of its speed against the collider (the more bouncy of
    /// the two colliders' materials counts; a collider without one takes its body's).</summary>
    public sealed class PhysicsMaterial2D : Object
    {
        public float bounciness;
    }
}
