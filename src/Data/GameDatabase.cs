using System;
using System.Collections.Generic;
using System.Linq;
using KhmerAdventure.Core;
using UnityEngine;

namespace KhmerAdventure.Data
{
    /// <summary>An item the player can carry. `icon` is a key the world art resolves.</summary>
    [Serializable]
    public class ItemDefinition
    {
        public string id;
        public string name;
        public string description;
        public string icon;
    }

    /// <summary>
    /// An NPC's authored dialogue. The `idle` lines play when the NPC has no quest to offer.
    /// </summary>
    [Serializable]
    public class NpcDefinition
    {
        public string id;
        public string name;
        public string[] idle;
    }

    /// <summary>What a quest asks the player to collect.</summary>
    [Serializable]
    public class QuestObjective
    {
        public string item;
        public int count;
    }

    /// <summary>What a quest pays out when it's turned in.</summary>
    [Serializable]
    public class QuestReward
    {
        public int coins;
        public List<ItemStack> items = new List<ItemStack>();
    }

    [Serializable]
    public class QuestTracker
    {
        public string offer;
        public string active;
        public string ready;
    }

    [Serializable]
    public class QuestDialogue
    {
        public string[] offer;
        public string[] active;
        public string[] ready;
        public string[] done;
    }

    /// <summary>
    /// A quest started by talking to `giver` and finished by returning to the
    /// same NPC with what the objective asks for.
    /// </summary>
    [Serializable]
    public class QuestDefinition
    {
        public string id;
        public string title;
        public string giver;
        public QuestObjective objective;
        public QuestReward reward;
        public string pickup_hint;
        public QuestTracker tracker;
        public QuestDialogue dialogue;
        public string[] requires = Array.Empty<string>();
    }

    [Serializable] internal class ItemFile  { public List<ItemDefinition>  items;  }
    [Serializable] internal class NpcFile   { public List<NpcDefinition>   npcs;   }
    [Serializable] internal class QuestFile { public List<QuestDefinition> quests; }

    /// <summary>
    /// All game content, defined in `Assets/Resources/GameData/*.json`. Unity's JsonUtility can't
    /// read a top-level JSON array, hence the small wrapper objects. The first access loads the files.
    /// </summary>
    public static class GameDatabase
    {
        private static Dictionary<string, ItemDefinition> items;
        private static Dictionary<string, NpcDefinition> npcs;
        private static List<QuestDefinition> quests;

        public static IReadOnlyList<QuestDefinition> Quests { get { EnsureLoaded(); return quests; } }

        public static ItemDefinition Item(string id)
        {
            EnsureLoaded();
            // An unknown id gets a placeholder named after the id, so callers never receive null.
            return items.TryGetValue(id, out var item) ? item : new ItemDefinition { id = id, name = id };
        }

        public static NpcDefinition Npc(string id)
        {
            EnsureLoaded();
            // Same fallback for NPCs, with a single "..." idle line.
            return npcs.TryGetValue(id, out var npc) ? npc
                 : new NpcDefinition { id = id, name = id, idle = new[] { "..." } };
        }

        public static QuestDefinition Quest(string id)
        {
            EnsureLoaded();
            // Unlike Item and Npc, an unknown id returns null. With duplicate ids the first in the
            // file wins.
            return quests.FirstOrDefault(q => q.id == id);
        }

        private static void EnsureLoaded()
        {
            // quests is assigned last, so a non-null value means items and npcs are loaded too.
            if (quests != null) return;

            // A missing or unparseable file yields an empty dictionary. A duplicate or null id
            // makes ToDictionary throw here rather than being logged.
            items = Load<ItemFile>("items")?.items?.ToDictionary(i => i.id) ?? new Dictionary<string, ItemDefinition>();
            npcs  = Load<NpcFile>("npcs")?.npcs?.ToDictionary(n => n.id)    ?? new Dictionary<string, NpcDefinition>();
            quests = Load<QuestFile>("quests")?.quests ?? new List<QuestDefinition>();
            Validate();
        }

        private static T Load<T>(string name) where T : class
        {
            // Resources paths have no extension: "items" loads Resources/GameData/items.json.
            var asset = Resources.Load<TextAsset>("GameData/" + name);
            if (asset == null) { Debug.LogError($"GameData: missing Resources/GameData/{name}.json"); return null; }
            // JsonUtility reports malformed JSON with ArgumentException; the file then counts as
            // empty.
            try { return JsonUtility.FromJson<T>(asset.text); }
            catch (ArgumentException e) { Debug.LogError($"GameData: {name}.json is not valid JSON: {e.Message}"); return null; }
        }

        // A content bug is reported at boot (with a message that says where it is)
        // rather than silently ignored.
        private static void Validate()
        {
            var questIds = new HashSet<string>();
            foreach (var q in quests)
            {
                // Absent optional fields become empty values so the rest of the game needn't
                // null-check them.
                if (q.requires == null) q.requires = Array.Empty<string>();
                if (q.reward == null) q.reward = new QuestReward();
                if (q.reward.items == null) q.reward.items = new List<ItemStack>();
                if (q.tracker == null) q.tracker = new QuestTracker();
                if (q.dialogue == null) q.dialogue = new QuestDialogue();

                // A duplicate is only logged; both copies stay in the list.
                if (!questIds.Add(q.id))
                    Debug.LogError($"GameData: duplicate quest id '{q.id}'");
                if (!npcs.ContainsKey(q.giver))
                    Debug.LogError($"GameData: quest '{q.id}' has unknown giver '{q.giver}'");
                if (q.objective == null || q.objective.count <= 0 || !items.ContainsKey(q.objective.item))
                    Debug.LogError($"GameData: quest '{q.id}' needs an objective with a known item and count > 0");
                foreach (var stack in q.reward.items)
                    if (!items.ContainsKey(stack.item_id))
                        Debug.LogError($"GameData: quest '{q.id}' rewards unknown item '{stack.item_id}'");
            }
            // A second pass, because a prerequisite may come later in the file than the quest that
            // requires it; questIds must be complete first.
            foreach (var q in quests)
                foreach (var prerequisite in q.requires)
                    if (!questIds.Contains(prerequisite))
                        Debug.LogError($"GameData: quest '{q.id}' requires unknown quest '{prerequisite}'");
        }
    }
}
