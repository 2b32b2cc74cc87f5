// Stand-in for the engine's 2D physics (Physics2D, Rigidbody2D, the 2D colliders, RaycastHit2D).
// Physics is not rebuilt. Bodies and colliders keep what is set on them, and every fixed step
// (Engine.FixedStepped) a body moves by its velocity: a dynamic body first takes gravity times
// its gravityScale, the forces added since the last step and its drag; a kinematic one goes where
// MovePosition/MoveRotation sent it. Nothing collides: Raycast and OverlapCircle answer "no hit"
// and no trigger fires, unless a caller (a test) sets an answer with Physics2D.raycastAnswer /
// overlapCircleAnswer, or fires a trigger with Physics2D.FireTriggerEnter/FireTriggerExit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0,
        StartAwake = 1,
        StartAsleep = 2
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1
    }

    public struct RaycastHit2D
    {
        public RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider2D collider { get; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();

        static Physics2D()
        {
            Engine.FixedStepped += Step;
            Engine.WorldReset += () =>
            {
                bodies.Clear();
                raycastAnswer = null;
                overlapCircleAnswer = null;
            };
        }

        internal static readonly Vector2 gravity = new Vector2(0f, -9.81f);

        /// <summary>Set by a caller to answer Raycast(origin, direction, distance, layerMask).</summary>
        public static Func<Vector2, Vector2, float, int, RaycastHit2D> raycastAnswer { get; set; }

        /// <summary>Set by a caller to answer OverlapCircle(point, radius, layerMask).</summary>
        public static Func<Vector2, float, int, Collider2D> overlapCircleAnswer { get; set; }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return raycastAnswer != null ? raycastAnswer(origin, direction, distance, layerMask) : default;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            return overlapCircleAnswer?.Invoke(point, radius, layerMask);
        }

        /// <summary>Fires OnTriggerEnter2D on both sides of a contact, as the engine does when a
        /// collider enters a trigger: the trigger's object hears of other, other's object of trigger.</summary>
        public static void FireTriggerEnter(Collider2D trigger, Collider2D other)
        {
            Send(trigger, "OnTriggerEnter2D", other);
            Send(other, "OnTriggerEnter2D", trigger);
        }

        /// <summary>Fires OnTriggerExit2D on both sides, as FireTriggerEnter does.</summary>
        public static void FireTriggerExit(Collider2D trigger, Collider2D other)
        {
            Send(trigger, "OnTriggerExit2D", other);
            Send(other, "OnTriggerExit2D", trigger);
        }

        // The message goes to the collider's object, and to its body's object when that is another one.
        static void Send(Collider2D to, string message, Collider2D about)
        {
            Engine.SendMessage(to.gameObject, message, about);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
                Engine.SendMessage(body.gameObject, message, about);
        }

        internal static void Add(Rigidbody2D body) => bodies.Add(body);

        static void Step(float dt)
        {
            foreach (var body in bodies.ToArray())
            {
                if (!body)
                    bodies.Remove(body);
                else if (body.gameObject.activeInHierarchy)
                    body.Step(dt);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        Vector2 force;
        Vector2? targetPosition;
        float? targetRotation;

        public Rigidbody2D()
        {
            Physics2D.Add(this);
        }

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                var e = transform.eulerAngles;
                transform.eulerAngles = new Vector3(e.x, e.y, value);
            }
        }

        public void AddForce(Vector2 force)
        {
            if (bodyType == RigidbodyType2D.Dynamic)
                this.force += force;
        }

        public void MovePosition(Vector2 position) => targetPosition = position;
        public void MoveRotation(float angle) => targetRotation = angle;

        public void WakeUp()
        {
        }

        internal void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Static)
                return;
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity += (Physics2D.gravity * gravityScale + force) * dt;
                velocity *= 1f / (1f + dt * drag);
                angularVelocity *= 1f / (1f + dt * angularDrag);
            }
            force = Vector2.zero;
            position = targetPosition ?? position + velocity * dt;
            rotation = targetRotation ?? rotation + angularVelocity * dt;
            targetPosition = null;
            targetRotation = null;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
        public float edgeRadius { get; set; }
    }
}
