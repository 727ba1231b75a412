using KhmerAdventure.Core;
using KhmerAdventure.Data;
using KhmerAdventure.Player;
using UnityEngine;

namespace KhmerAdventure.Quest
{
    /// <summary>
    /// A pickup lying in the world.
    /// Walking through it grabs it.
    /// </summary>
    public class CollectibleItem : MonoBehaviour
    {
        public string PickupId;
        public string ItemId;
        public Transform Visual;

        private float phase;
        /// <summary>
        /// Static, so the 6-second hint cooldown is shared by all pickups and walking between
        /// several does not repeat the message.
        /// </summary>
        private static float nextHintTime;

        private void Start()
        {
            // Random start phase so pickups do not bob in unison.
            phase = Random.value * Mathf.PI * 2;
            GameSession.Instance.Changed += Refresh;
            Refresh();
        }

        private void OnDestroy()
        {
            if (GameSession.Instance != null) GameSession.Instance.Changed -= Refresh;
        }

        private void Update()
        {
            if (Visual != null)
            {
                Visual.localPosition = new Vector3(0, 0.06f + Mathf.Sin(Time.time * 3f + phase) * 0.06f, 0);
            }
        }

        private void Refresh()
        {
            // The subscription outlives deactivation, so a session change such as a progress reset
            // can bring the pickup back.
            gameObject.SetActive(!QuestManager.Instance.IsPickedUp(PickupId));
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.GetComponentInParent<PlayerController>() == null) return;
            // A successful pickup needs no hint.
            if (QuestManager.Instance.TryPickUp(PickupId, ItemId)) return;

            // Stepped in but it could not be picked up, so say why,
            // but not on every frame the player is nearby.
            string hint = QuestManager.Instance.PickupHint(ItemId);
            if (!string.IsNullOrEmpty(hint) && Time.time >= nextHintTime)
            {
                nextHintTime = Time.time + 6f;
                Notifications.Post(hint);
            }
        }
    }
}
