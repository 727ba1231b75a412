using System.Collections.Generic;
using UnityEngine;

namespace KhmerAdventure.NPC
{
    /// <summary>
    /// Anything the player can interact with: an NPC, the shrine, a pickup.
    /// The interactor finds the closest one in range and calls <see cref="Interact"/>.
    /// </summary>
    public abstract class Interactable : MonoBehaviour
    {
        /// <summary>
        /// World units, measured from this transform's position to the player's.
        /// </summary>
        public float Radius = 1.5f;
        public abstract string Prompt { get; }
        public abstract void Interact();

        /// <summary>Icon above an NPC's head while it has a quest to hand out.
        /// Empty on everything with nothing to say.</summary>
        public virtual string Marker => "";

        /// <summary>Where the marker floats: just over the head.</summary>
        public virtual Vector3 LabelAnchor => transform.position + Vector3.up * 1.4f;

        /// <summary>
        /// Shared by every scene object. Only enabled objects are listed, so disabled ones are
        /// never picked.
        /// </summary>
        public static readonly List<Interactable> All = new List<Interactable>();

        /// <summary>
        /// Overrides must call base, or the object never enters All and cannot be found.
        /// </summary>
        protected virtual void OnEnable()
        {
            All.Add(this);
        }

        protected virtual void OnDisable()
        {
            All.Remove(this);
        }
    }
}
