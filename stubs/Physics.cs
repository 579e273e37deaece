// Stand-in for Unity's 2D physics: bodies that move by their velocity, colliders, and the
// contacts that the host reports (there is no solver).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;

        /// <summary>Degrees about z, kept in the transform.</summary>
        public float rotation
        {
            get => transform.rotation.zAngle;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        /// <summary>Unit mass: a force acts for one frame, an impulse at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += mode == ForceMode2D.Force ? force * Time.deltaTime : force;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        /// <summary>
        /// A contact between two objects, reported by the host. Returns false when there is none:
        /// an object is inactive or has no collider, or their collision is ignored.
        /// </summary>
        public static bool Contact(GameObject a, GameObject b)
        {
            Collider2D ca = a == null || !a.activeSelf ? null : a.GetComponent<Collider2D>();
            Collider2D cb = b == null || !b.activeSelf ? null : b.GetComponent<Collider2D>();
            if (ca == null || cb == null || ignored.Contains((ca, cb))) return false;
            bool trigger = ca.isTrigger || cb.isTrigger;
            Touch(a, b, cb, trigger);
            Touch(b, a, ca, trigger);
            return true;
        }

        private static void Touch(GameObject self, GameObject other, Collider2D otherCollider, bool trigger)
        {
            foreach (MonoBehaviour b in self.components.OfType<MonoBehaviour>().ToArray())
            {
                if (trigger) Engine.Call(b, "OnTriggerEnter2D", otherCollider);
                else Engine.Call(b, "OnCollisionEnter2D", new Collision2D { gameObject = other });
            }
        }
    }
}
