/*
 * Turns talking to a villager into dialogue chosen by the state of the quest it gives. With no
 * quest, the NPC's idle lines play. An available quest shows its offer lines with Accept passed to
 * Show. Otherwise the active, ready or done lines play, and the ready ones carry TurnIn. The
 * marker above the NPC runs the same checks, and every quest line goes through
 * QuestManager.Format.
 */
using KhmerAdventure.Core;
using KhmerAdventure.Data;
using KhmerAdventure.Quest;
using KhmerAdventure.UI;
using UnityEngine;

namespace KhmerAdventure.NPC
{
    /// <summary>
    /// A static, idly animated character whose dialogue and quest reaction come
    /// entirely from data: `npcs.json` through `GameDatabase.Npc(NpcId)`.
    /// The quest marker and quest dialogue come from the quest the giver offers.
    /// </summary>
    public class QuestGiverNpc : Interactable
    {
        public string NpcId;

        /// <summary>
        /// Looked up on each use, so an unknown NpcId gets GameDatabase's placeholder named after
        /// the id rather than null.
        /// </summary>
        private NpcDefinition Definition => GameDatabase.Npc(NpcId);

        public override string Prompt => "Talk to " + Definition.name;

        /// <summary>"!" waiting to be taken, "?" waiting to be returned.</summary>
        public override string Marker
        {
            get
            {
                var quests = QuestManager.Instance;
                var quest = quests.QuestFor(NpcId);
                if (quest == null) return "";
                // Availability is checked before state, so a quest that can be taken shows "!"
                // whatever StateOf reports.
                if (quests.IsAvailable(quest)) return "!";
                return quests.StateOf(quest) == QuestState.ReadyToTurnIn ? "?" : "";
            }
        }

        public override void Interact()
        {
            var quests = QuestManager.Instance;
            var dialog = DialogueController.Instance;
            string name = Definition.name;
            var quest = quests.QuestFor(NpcId);

            if (quest == null)                                  { dialog.Show(name, Definition.idle); return; }
            if (quests.IsAvailable(quest))                      dialog.Show(name, Format(quests, quest, quest.dialogue.offer), () => quests.Accept(quest));
            else                                                ShowQuestState(dialog, quests, quest, name);
        }

        private void ShowQuestState(DialogueController dialog, QuestManager quests,
                                    QuestDefinition quest, string name)
        {
            switch (quests.StateOf(quest))
            {
                case QuestState.Active:
                    dialog.Show(name, Format(quests, quest, quest.dialogue.active));
                    break;
                case QuestState.ReadyToTurnIn:
                    dialog.Show(name, Format(quests, quest, quest.dialogue.ready), () => quests.TurnIn(quest));
                    break;
                // Any other state, completed included, falls through to the done lines.
                default:
                    dialog.Show(name, Format(quests, quest, quest.dialogue.done)); 
                    break;
            }
        }

        private static string[] Format(QuestManager quests, QuestDefinition quest, string[] lines)
            => System.Array.ConvertAll(lines ?? new[] { "..." }, l => quests.Format(quest, l));
    }
}
