using UnityEngine;

namespace KhmerAdventure.Core
{
    /// <summary>
    /// A smoothed top-down camera that follows a target and stays inside the island.
    /// `Target` doesn't have to exist when the camera starts: `GameBootstrap` points
    /// it at the spawned player a moment later, and nothing else has to change.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraFollow : MonoBehaviour
    {
        public Transform Target;

        /// <summary>
        /// Roughly the seconds SmoothDamp takes to catch up; 0 follows without lag.
        /// </summary>
        public float SmoothTime = 0.15f;

        /// <summary>The box the camera's centre may move in (world units, island only).</summary>
        public Rect Bounds;

        private Camera cam;
        /// <summary>
        /// SmoothDamp's running velocity. It must persist between frames and is reset on a snap.
        /// </summary>
        private Vector3 velocity;

        private void Awake() => cam = GetComponent<Camera>();

        // LateUpdate so the player has finished its movement step for this frame;
        // following in Update would lag a frame and judder at high frame rates.
        private void LateUpdate()
        {
            if (Target == null) return;

            var look = Target.position + Vector3.up * 0.5f; // look slightly above feet, not at them
            var wanted = ClampToBounds(look);
            // Keep the camera's own depth (-10 from GameBootstrap) so it stays in front of the
            // sprites.
            wanted.z = transform.position.z;

            transform.position = Vector3.SmoothDamp(transform.position, wanted, ref velocity, SmoothTime);
        }

        /// <summary>Jump to the target's position rather than gliding there (level load / respawn).</summary>
        public void SnapToTarget()
        {
            if (Target == null) return;
            var wanted = ClampToBounds(Target.position + Vector3.up * 0.5f); // the same look point as LateUpdate
            wanted.z = transform.position.z;
            transform.position = wanted;
            // Zeroing velocity stops leftover momentum carrying the camera past after a jump.
            velocity = Vector3.zero;
        }

        // When the view is wider than the island the camera centres instead of clamping
        // (one axis centres while the other still tracks—the island needn't be square).
        private Vector3 ClampToBounds(Vector3 p)
        {
            // Orthographic size is half the view height in world units. Example: size 6.5 at 16:9
            // gives halfW ≈ 11.56.
            float halfH = cam.orthographicSize;
            float halfW = halfH * cam.aspect;

            // Keeps the view's edges inside Bounds. For xMin -20 and xMax 20 with halfW 11.56, the
            // centre x stays in [-8.44, 8.44].
            p.x = Bounds.width  > halfW * 2 ? Mathf.Clamp(p.x, Bounds.xMin + halfW, Bounds.xMax - halfW) : Bounds.center.x;
            p.y = Bounds.height > halfH * 2 ? Mathf.Clamp(p.y, Bounds.yMin + halfH, Bounds.yMax - halfH) : Bounds.center.y;
            return p;
        }
    }
}
