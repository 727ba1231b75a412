// A stand-in for the engine's 2D physics: axis-aligned boxes. A rigidbody moves by its
// velocity each step and is stopped by the solid colliders of other active objects; a
// trigger that overlaps a rigidbody's collider gets OnTriggerStay2D each step.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    public enum CapsuleDirection2D { Vertical, Horizontal }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        /// <summary>Width and height of the box that holds the shape.</summary>
        protected abstract Vector2 Extent { get; }

        internal Rect Box
        {
            get
            {
                Vector2 centre = (Vector2)transform.position + offset;
                return new Rect(centre.x - Extent.x / 2f, centre.y - Extent.y / 2f, Extent.x, Extent.y);
            }
        }

        internal bool Overlaps(Collider2D other)
        {
            Rect a = Box, b = other.Box;
            return a.xMin < b.xMax && a.xMax > b.xMin && a.yMin < b.yMax && a.yMax > b.yMin;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        protected override Vector2 Extent => size;
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction { get; set; }
        protected override Vector2 Extent => size;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        protected override Vector2 Extent => new Vector2(radius * 2f, radius * 2f);
    }

    public static class Physics2D
    {
        internal static void Step()
        {
            var active = Engine.Objects.Where(o => o.activeInHierarchy).ToList();
            var colliders = active.SelectMany(o => o.components.OfType<Collider2D>()).ToList();
            foreach (var body in active.Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null))
            {
                var own = body.gameObject.components.OfType<Collider2D>().ToList();
                var solids = colliders.Where(c => !c.isTrigger && c.gameObject != body.gameObject).ToList();
                Vector2 delta = body.linearVelocity * Time.fixedDeltaTime;
                // One axis at a time, so she slides along a wall rather than sticking to it.
                Move(body, own, solids, new Vector2(delta.x, 0f));
                Move(body, own, solids, new Vector2(0f, delta.y));

                foreach (var trigger in colliders.Where(c => c.isTrigger && c.gameObject != body.gameObject))
                    foreach (var mine in own.Where(trigger.Overlaps))
                    {
                        // A pickup may switch itself off in its own handler.
                        if (!trigger.gameObject.activeInHierarchy) break;
                        Engine.SendTo(trigger.gameObject, "OnTriggerStay2D", mine);
                        Engine.SendTo(body.gameObject, "OnTriggerStay2D", trigger);
                    }
            }
        }

        /// <summary>A step that would run into a solid it wasn't already touching is not taken.</summary>
        private static void Move(Rigidbody2D body, List<Collider2D> own, List<Collider2D> solids, Vector2 step)
        {
            if (step.sqrMagnitude == 0f) return;
            var touching = solids.Where(s => own.Any(s.Overlaps)).ToList();
            Vector2 from = body.position;
            body.position = from + step;
            if (solids.Any(s => !touching.Contains(s) && own.Any(s.Overlaps))) body.position = from;
        }
    }
}
