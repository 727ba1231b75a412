using KhmerAdventure.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace KhmerAdventure.Player
{
    /// <summary>
    /// Top-down movement: arrows and WASD.
    ///
    /// Visual  - the child transform that carries the drawn sprite; it bobs
    ///           while walking while the collider stays put.
    /// Body    - the sprite that is flipped to face the direction of travel.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class PlayerController : MonoBehaviour
    {
        public float Speed = 4.5f;
        public Transform Visual;
        public SpriteRenderer Body;

        private Rigidbody2D rb;
        private Vector2 move;
        private float walkTime;

        private void Awake()
        {
            rb = GetComponent<Rigidbody2D>();
            // Top-down: no gravity and no spin from collisions.
            rb.gravityScale = 0f;
            rb.freezeRotation = true;
            rb.interpolation = RigidbodyInterpolation2D.Interpolate;
            // Never let the body sleep: a sleeping body ignores velocity set
            // from code, so movement would lag or stop after standing still.
            rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        }

        private void Update()
        {
            // ClampMagnitude keeps diagonals at normal speed. (1, 1) has length about 1.41 and is
            // cut to 1.
            move = UIState.BlocksGameplay ? Vector2.zero : Vector2.ClampMagnitude(ReadMove(), 1f);

            bool walking = move.sqrMagnitude > 0.01f;
            // Read before walkTime advances, so a change in step index means a new footfall began
            // this frame. |sin(12t)| peaks every π/12 s (about 0.26 s), and StepIndex ticks at the
            // same rate.
            int stepBefore = StepIndex;
            // Resetting to 0 on stop settles the bob at rest and makes the next walk start from
            // step 0.
            walkTime = walking ? walkTime + Time.deltaTime : 0f;
            if (walking && StepIndex != stepBefore) Audio.AudioManager.Play(Audio.Sfx.Step);

            // The drawn body bobs as she walks; the collider stays put.
            if (Visual != null) Visual.localPosition = new Vector3(0f, Mathf.Abs(Mathf.Sin(walkTime * 12f)) * 0.08f, 0f);

            // Face the direction of travel.
            if (Body != null && Mathf.Abs(move.x) > 0.01f) Body.flipX = move.x < 0f;
        }

        /// <summary>Which footfall of the walk we are on: one per bob of the sprite.</summary>
        private int StepIndex => (int)(walkTime * 12f / Mathf.PI);

        /// <summary>Keyboard only - arrows and WASD, read straight from the device.</summary>
        private static Vector2 ReadMove()
        {
            Keyboard k = Keyboard.current;
            if (k == null) return Vector2.zero;

            // Opposite keys held together cancel to 0.
            float h = ((k.dKey.isPressed || k.rightArrowKey.isPressed) ? 1f : 0f)
                    - ((k.aKey.isPressed || k.leftArrowKey.isPressed) ? 1f : 0f);
            float v = ((k.wKey.isPressed || k.upArrowKey.isPressed) ? 1f : 0f)
                    - ((k.sKey.isPressed || k.downArrowKey.isPressed) ? 1f : 0f);
            return new Vector2(h, v);
        }

        private void FixedUpdate()
        {
            // Input is read in Update, and velocity is applied on the physics step.
            rb.linearVelocity = move * Speed;
        }

        /// <summary>Move without colliding.</summary>
        public void Teleport(Vector2 position)
        {
            // Setting both positions moves the body without a sweep, so nothing is hit on the way.
            // It also puts the drawn position at the new spot at once.
            rb.position = position;
            transform.position = position;
            // Cleared so leftover velocity does not carry her on from the new spot.
            rb.linearVelocity = Vector2.zero;
        }
    }
}
