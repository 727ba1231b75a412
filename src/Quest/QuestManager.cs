using System;
using System.Collections.Generic;
using System.Linq;
using KhmerAdventure.Audio;
using KhmerAdventure.Core;
using KhmerAdventure.Data;
using KhmerAdventure.Inventory;
using UnityEngine;

namespace KhmerAdventure.Quest
{
    /// <summary>
    /// Quest flow: accept from the giver -> gather the objective items ->
    /// turn in to the giver -> receive coins and items.
    /// Progress counts the items in the backpack, not a separate tally.
    /// </summary>
    public class QuestManager : MonoBehaviour
    {
        public static QuestManager Instance { get; private set; }

        private static GameSession Session => GameSession.Instance;

        private void Awake()
        {
            // The last instance to wake replaces any earlier one.
            Instance = this;
        }

        // ------------------------------------------------------------ queries

        public QuestState StateOf(QuestDefinition quest)
        {
            // No record means the quest was never accepted. Accept creates the record, and TurnIn
            // only changes its state.
            QuestRecord record = Record(quest.id);
            if (record == null) return QuestState.NotStarted;
            if (record.state == SaveData.Completed) return QuestState.Completed;
            // Active and ReadyToTurnIn are worked out from the backpack on every call. With a
            // count of 5, holding 5 makes it ready, and losing one makes it Active again.
            return Have(quest) >= quest.objective.count ? QuestState.ReadyToTurnIn : QuestState.Active;
        }

        /// <summary>Pieces on hand, capped at the objective.</summary>
        public int Have(QuestDefinition quest)
        {
            // Extra pieces never show past the target. Holding 7 of 5 reads 5.
            return Mathf.Min(PlayerInventory.Count(quest.objective.item), quest.objective.count);
        }

        /// <summary>A quest can be started once every quest it requires is done.</summary>
        public bool IsAvailable(QuestDefinition quest)
        {
            // An empty requires list makes All return true, so a quest with no prerequisites is
            // available from the start.
            return StateOf(quest) == QuestState.NotStarted
                   && quest.requires.All(id => Record(id)?.state == SaveData.Completed);
        }

        /// <summary>Quests worth showing in the tracker: everything begun, or
        /// the one you should start next. Before you start the chain that's
        /// just the opening quest - showing all of them would bury it.</summary>
        public IEnumerable<QuestDefinition> Tracked
        {
            get
            {
                List<QuestDefinition> underway = GameDatabase.Quests
                    .Where(q => StateOf(q) is QuestState.Active or QuestState.ReadyToTurnIn)
                    .ToList();
                // Take(1) picks the first available quest in database order.
                return underway.Count > 0 ? underway : GameDatabase.Quests.Where(IsAvailable).Take(1);
            }
        }

        public bool AllCompleted => GameDatabase.Quests.All(q => StateOf(q) == QuestState.Completed);

        /// <summary>The quest shown in an NPC's menu: ready first, then
        /// underway, then one newly available, then one already done.</summary>
        public QuestDefinition QuestFor(string npcId)
        {
            List<QuestDefinition> forNpc = GameDatabase.Quests.Where(q => q.giver == npcId).ToList();
            // If the giver has nothing else, the menu falls back to the latest finished quest. It
            // is null only if the NPC gives no quests.
            return forNpc.FirstOrDefault(q => StateOf(q) == QuestState.ReadyToTurnIn)
                   ?? forNpc.FirstOrDefault(q => StateOf(q) == QuestState.Active)
                   ?? forNpc.FirstOrDefault(IsAvailable)
                   ?? forNpc.LastOrDefault(q => StateOf(q) == QuestState.Completed);
        }

        public bool IsPickedUp(string pickupId)
        {
            return Session.Data.collected_items.Contains(pickupId);
        }

        // ------------------------------------------------------------ actions

        public void Accept(QuestDefinition quest)
        {
            if (!IsAvailable(quest)) return;
            Session.Data.quests.Add(new QuestRecord { id = quest.id, state = SaveData.Active });
            Session.NotifyChanged();
            Notifications.Post("Quest started: " + quest.title);
            AudioManager.Play(Sfx.QuestStart);
        }

        /// <summary>
        /// Called by every walk-up pickup. An item can only be taken while an
        /// active quest asks for it; each pickup is taken once.
        /// </summary>
        public bool TryPickUp(string pickupId, string itemId)
        {
            // Checked first, so a pickup that was already taken never gives a second item.
            if (IsPickedUp(pickupId)) return false;

            // Once the quest holds enough pieces it is ReadyToTurnIn rather than Active. Further
            // pickups of that item are then refused unless another active quest asks for it.
            QuestDefinition quest = GameDatabase.Quests.FirstOrDefault(q =>
                q.objective.item == itemId && StateOf(q) == QuestState.Active);
            if (quest == null) return false;

            // The pickup id is saved with the progress, so the same pickup stays taken after a
            // reload or cloud load.
            Session.Data.collected_items.Add(pickupId);
            PlayerInventory.Add(itemId, 1);
            AudioManager.Play(Sfx.Pickup);
            // StateOf is read again after the Add, so the pickup that completes the count posts
            // the ready line instead of "x 5/5".
            Notifications.Post(StateOf(quest) == QuestState.ReadyToTurnIn
                ? quest.tracker.ready + "!"
                : $"{GameDatabase.Item(itemId).name} {Have(quest)}/{quest.objective.count}");

            Session.NotifyChanged();
            return true;
        }

        /// <summary>The hint for an item whose quest has not been started yet,
        /// or null if there is none.</summary>
        public string PickupHint(string itemId)
        {
            return GameDatabase.Quests.FirstOrDefault(q =>
                q.objective.item == itemId && StateOf(q) == QuestState.NotStarted)?.pickup_hint;
        }

        /// <summary>Hands in the objective items and pays out the reward.</summary>
        public void TurnIn(QuestDefinition quest)
        {
            // This guard also blocks a second turn-in, because the state becomes "completed"
            // below.
            if (StateOf(quest) != QuestState.ReadyToTurnIn) return;

            // Only the objective count is removed. Pieces beyond it stay in the backpack.
            PlayerInventory.Remove(quest.objective.item, quest.objective.count);
            // Record cannot be null here: ReadyToTurnIn needs a record.
            Record(quest.id).state = SaveData.Completed;

            Session.Data.coins += quest.reward.coins;
            foreach (ItemStack stack in quest.reward.items)
            {
                PlayerInventory.Add(stack.item_id, stack.qty);
            }

            // One change notice after all of the reward has been applied, so a save captures coins
            // and items together.
            Session.NotifyChanged();
            AudioManager.Play(Sfx.QuestComplete);

            if (quest.reward.coins > 0) Notifications.Post($"+{quest.reward.coins} coins!");
            foreach (ItemStack stack in quest.reward.items)
            {
                Notifications.Post("Received: " + GameDatabase.Item(stack.item_id).name
                                   + (stack.qty > 1 ? $" x{stack.qty}" : ""));
            }
        }

        /// <summary>Tracker line for a quest, with {have}/{count}/{coins} filled in.</summary>
        public string TrackerText(QuestDefinition quest)
        {
            string template = StateOf(quest) switch
            {
                QuestState.NotStarted => quest.tracker.offer,
                QuestState.Active => quest.tracker.active,
                QuestState.ReadyToTurnIn => quest.tracker.ready,
                _ => "Complete!"
            };
            return Format(quest, template);
        }

        public string Format(QuestDefinition quest, string text)
        {
            // A null template gives an empty line. Placeholders other than these three are left as
            // written.
            return (text ?? "")
                .Replace("{have}", Have(quest).ToString())
                .Replace("{count}", quest.objective.count.ToString())
                .Replace("{coins}", quest.reward.coins.ToString());
        }

        private static QuestRecord Record(string questId)
        {
            // Find returns null when the quest has no record.
            return Session.Data.quests.Find(r => r.id == questId);
        }
    }
}
