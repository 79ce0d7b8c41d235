// Stand-in for the Unity engine (UnityEngine): 2D bodies that move by their velocity, and box trigger overlaps.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float drag;
        public float mass = 1;

        /// <summary>A force acts for one fixed step: velocity changes by force / mass × fixedDeltaTime.</summary>
        public void AddForce(Vector2 force) => velocity += force / mass * Time.fixedDeltaTime;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset;
        public Vector2 size = Vector2.one;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Moves the bodies, then sends OnTriggerEnter2D to both sides of each overlap that has begun,
        /// where one collider is a trigger. A contact lasts while both stay enabled and overlapping.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>())
            {
                if (!body.gameObject.activeInHierarchy) continue;
                // Bodies move only by velocity and drag here; Unity would also pull a dynamic
                // Rigidbody2D down by Physics2D.gravity.
                body.transform.position += (Vector3)(body.velocity * dt);
                body.velocity *= 1f / (1f + dt * body.drag);
                if (body.angularVelocity != 0) body.transform.rotation = Quaternion.Euler(0, 0, body.angularVelocity * dt) * body.transform.rotation;
            }

            var boxes = new List<(BoxCollider2D col, Vector2 center, Vector2 half)>();
            foreach (BoxCollider2D col in Engine.Live<BoxCollider2D>())
            {
                if (!col.isActiveAndEnabled) continue;
                Vector3 scale = col.transform.lossyScale;
                boxes.Add((col, col.transform.TransformPoint(col.offset), new Vector2(Mathf.Abs(col.size.x * scale.x), Mathf.Abs(col.size.y * scale.y)) / 2));
            }

            var current = new HashSet<(Collider2D, Collider2D)>();
            var begun = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var a = boxes[i];
                    var b = boxes[j];
                    // Unlike Unity, a trigger pair needs no Rigidbody2D, and two solid colliders
                    // neither block nor report each other.
                    if (!a.col.isTrigger && !b.col.isTrigger) continue;
                    // Boxes are tested axis-aligned, ignoring the rotation that Unity's
                    // BoxCollider2D follows.
                    if (Mathf.Abs(a.center.x - b.center.x) >= a.half.x + b.half.x || Mathf.Abs(a.center.y - b.center.y) >= a.half.y + b.half.y) continue;
                    var pair = a.col.id < b.col.id ? (a.col, b.col) : ((Collider2D)b.col, (Collider2D)a.col);
                    current.Add(pair);
                    if (!Engine.InContact(pair)) begun.Add(pair);
                }
            }
            Engine.SetContacts(current);

            foreach ((Collider2D a, Collider2D b) in begun)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        private static void SendTrigger(Collider2D self, Collider2D other)
        {
            if (!self.isActiveAndEnabled || !other.isActiveAndEnabled) return;
            foreach (Component c in self.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour b && !b.destroyed) Engine.Send(b, "OnTriggerEnter2D", other);
            }
        }
    }
}
