/*
 * Each frame picks the nearest Interactable whose own radius covers the player. On an E or Space
 * press it advances an open dialogue, or else interacts with that target.
 */
using KhmerAdventure.NPC;
using KhmerAdventure.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace KhmerAdventure.Player
{
    /// <summary>
    /// Proximity + E/Space: finds the closest Interactable in range, advances dialogue.
    /// </summary>
    public class PlayerInteractor : MonoBehaviour
    {
        public Interactable Current { get; private set; }

        private void Update()
        {
            // Current is refreshed before the panel check, so it stays current even while an open
            // panel swallows the key press.
            Current = UIState.BlocksGameplay ? null : FindNearest();

            if (UIState.PanelOpen)
            {
                return;
            }

            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || (!keyboard.eKey.wasPressedThisFrame && !keyboard.spaceKey.wasPressedThisFrame))
            {
                return;
            }

            DialogueController dialogue = DialogueController.Instance;
            // An open dialogue takes the key press first, so advancing dialogue never also
            // interacts with the nearest target.
            if (dialogue != null && dialogue.IsOpen)
            {
                dialogue.Advance();
            }
            else if (Current != null)
            {
                Current.Interact();
            }
        }

        private Interactable FindNearest()
        {
            Interactable best = null;
            float bestDistance = float.MaxValue;
            foreach (Interactable interactable in Interactable.All)
            {
                float distance = Vector2.Distance(transform.position, interactable.transform.position);
                // The radius test includes its edge, and the strict less-than keeps the earlier
                // entry in All on a tie.
                if (distance <= interactable.Radius && distance < bestDistance)
                {
                    best = interactable;
                    bestDistance = distance;
                }
            }
            return best;
        }
    }
}
