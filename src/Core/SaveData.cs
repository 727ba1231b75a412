using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KhmerAdventure.Core
{
    [Serializable]
    public class QuestRecord
    {
        public string id;     // a quest definition's `id`, `GameDatabase.Quest`
        /// <summary>
        /// Holds the lowercase SaveData.Active or SaveData.Completed constant.
        /// </summary>
        public string state;  // Active or Completed; a locked quest has no record at all
    }

    [Serializable]
    public class ItemStack
    {
        public string item_id;
        public int qty;
    }

    /// <summary>
    /// Everything that persists between runs, serialised as JSON to `PlayerPrefs`.
    /// Save v2 replaces the single `quest_state` string with per-quest records
    /// and an inventory.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        /// <summary>
        /// Raising this needs a matching upgrade step in FromJson.
        /// </summary>
        public const int CurrentVersion = 2;

        public const string Active = "active";
        public const string Completed = "completed";

        public int version;
        public List<QuestRecord> quests = new List<QuestRecord>();

        public int coins;
        public List<ItemStack> inventory = new List<ItemStack>();

        /// <summary>Every pickup the player has collected, by `CollectibleItem.PickupId`.</summary>
        public List<string> collected_items = new List<string>();

        public float player_x;                           // where to resume exploring
        public float player_y;

        /// <summary>
        /// Collected pickups alone don't count as progress.
        /// </summary>
        public bool HasProgress => coins > 0 || quests.Count > 0 || inventory.Count > 0;

        /// <summary>
        /// Everything else starts empty; the position is the spawn point.
        /// </summary>
        public static SaveData CreateNew(Vector2 spawn) => new SaveData
        {
            version          = CurrentVersion,
            player_x = spawn.x,
            player_y = spawn.y,
        };

        /// <summary>
        /// Parses a save, upgrading the previous (v1) shape in place.
        /// </summary>
        public static SaveData FromJson(string json)
        {
            var data = JsonUtility.FromJson<SaveData>(json);
            // These guards guarantee non-null lists whatever the JSON held.
            data.quests ??= new List<QuestRecord>();
            data.inventory ??= new List<ItemStack>();
            data.collected_items ??= new List<string>();

            // A save without a version field reads as 0 and is upgraded too.
            if (data.version < 2)
                data.UpgradeFromV1(JsonUtility.FromJson<SaveDataV1>(json));

            return data;
        }

        /// <summary>
        /// v1 knew only one quest: none began, one begun and not turned in (the
        /// "ready" state was derived, a begun quest was always finishable there), or
        /// done. Every collected lotus came from the one giver.
        /// </summary>
        private void UpgradeFromV1(SaveDataV1 old)
        {
            // Example: collected ["lotus_1", "lotus_3"] gives 2 lotuses.
            int lotuses = collected_items.Count(id => id.StartsWith("lotus_"));
            switch (old.quest_state)
            {
                case "active":
                case "ready_to_turn_in":
                    quests.Add(new QuestRecord { id = "lotus_offering", state = Active });
                    // Only an unfinished quest gets the picked-up lotuses back; a completed one
                    // gets none.
                    if (lotuses > 0) inventory.Add(new ItemStack { item_id = "lotus", qty = lotuses });
                    break;
                case "completed":
                    quests.Add(new QuestRecord { id = "lotus_offering", state = Completed });
                    break;
            }
            // Stamped even when nothing matched, so the next load doesn't upgrade again.
            version = CurrentVersion;
        }

        [Serializable]
        private class SaveDataV1
        {
            public string quest_state;
        }
    }
}
