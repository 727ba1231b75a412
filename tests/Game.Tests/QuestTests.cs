/*
 * Plays the two village quests and checks the quest rules through the harness: walking, standing
 * at spots, talking NPCs through their lines, and reading quest states, item counts, coins and
 * drawn HUD text. QuestTests covers the played paths, the HUD, the inventory panel and
 * build-environment selection. QuestRuleTests calls QuestManager, PlayerInventory and GameDatabase
 * directly to pin down their rules. Quest state follows the backpack: item counts decide Active
 * versus ReadyToTurnIn, and a turn-in takes the items and pays the reward.
 */
using System;
using System.IO;
using System.Linq;
using KhmerAdventure.Core;
using KhmerAdventure.Data;
using KhmerAdventure.Inventory;
using KhmerAdventure.NPC;
using KhmerAdventure.Quest;
using KhmerAdventure.UI;
using KhmerAdventure.World;
using UnityEngine;
using Xunit;
using static KhmerAdventure.Tests.Harness;

namespace KhmerAdventure.Tests
{
    public class QuestTests
    {
        /// <summary>
        /// These standing spots sit beside each quest giver, close enough for the talk prompt and
        /// TalkThrough.
        /// </summary>
        private static readonly Vector2 BesideSophea = new Vector2(-4.2f, 1.9f);
        private static readonly Vector2 BesideVuthy = new Vector2(8.6f, 1.9f);

        /// <summary>
        /// Finds the quest giver with this NpcId among all interactables; Single throws if none or
        /// more than one matches.
        /// </summary>
        private static QuestGiverNpc Npc(string id) => Interactable.All.OfType<QuestGiverNpc>().Single(n => n.NpcId == id);

        private static void Collect(string item)
        {
            // Stands at every pickup of that item in turn, so each one is collected if its quest
            // allows it.
            foreach (var (_, _, at) in VillageBuilder.Pickups.Where(p => p.item == item)) StandAt(at);
        }

        [Fact]
        public void WalkingUpToAnNpcOffersTalkEOpensHerDialogueAndAnNpcWithoutAQuestSaysHerIdleLines()
        {
            Boot(fresh: true);
            // Walking left and then up from the spawn reaches the first quest giver and shows her
            // talk prompt.
            Hold("a", 56);
            Hold("w", 72);
            Assert.Contains("[E] Talk to Yeay Sophea", Texts("Box"));

            Press("e");
            Assert.True(DialogueController.Instance.IsOpen);
            Assert.Equal("Yeay Sophea", DialogueController.Instance.Speaker);
            Assert.DoesNotContain("[E] Talk to Yeay Sophea", Texts("Box"));
            // Presses finish and move through her three offer lines; the last one accepts.
            for (int i = 0; i < 5; i++) Press("e");
            // After five presses, the last offer line is fully shown; the sixth press accepts the
            // quest and closes the dialogue.
            Assert.Equal("I will give you 50 coins for your help.", DialogueController.Instance.VisibleText);
            Press("e");
            Assert.False(DialogueController.Instance.IsOpen);
            Assert.Equal(QuestState.Active, QuestManager.Instance.StateOf(GameDatabase.Quest("lotus_offering")));

            // The second giver's quest is still locked, so talking to him gives only his idle
            // lines.
            StandAt(BesideVuthy);
            Assert.Equal(new[] { "Hello there, young one.", "Have you seen my wife, Yeay Sophea? She may need a hand." },
                         TalkThrough());
        }

        [Fact]
        public void TheLotusQuestThenThePalmSugarQuestRunFromAcceptToReward()
        {
            Boot(fresh: true);
            var quests = QuestManager.Instance;
            var lotus = GameDatabase.Quest("lotus_offering");
            var sugar = GameDatabase.Quest("palm_sugar_sweets");
            // Markers show quest state over each giver: "!" for an offer, "?" once the items are
            // ready, and empty when nothing is available.
            Assert.Equal("!", Npc("yeay_sophea").Marker);
            Assert.Equal("", Npc("ta_vuthy").Marker);

            StandAt(BesideSophea);
            TalkThrough();
            Assert.Equal(QuestState.Active, quests.StateOf(lotus));
            Assert.Contains("Quest started: A Lotus Offering", Texts("Box"));

            // Palm sugar before its quest: the hint, and nothing taken.
            Collect("palm_sugar");
            Assert.Contains(sugar.pickup_hint, Texts("Box"));
            Assert.Equal(0, PlayerInventory.Count("palm_sugar"));
            // The pickup id stays unclaimed, so this palm sugar can still be collected once its
            // quest is active.
            Assert.False(quests.IsPickedUp("palm_sugar_1"));

            // Pickups[0] is a lotus; one pickup gives a count of 1 and the 1/5 progress box.
            StandAt(VillageBuilder.Pickups[0].at);
            Assert.Equal(1, PlayerInventory.Count("lotus"));
            Assert.Contains("Lotus 1/5", Texts("Box"));
            Collect("lotus");
            Assert.Equal(5, PlayerInventory.Count("lotus"));
            Assert.Contains("Bring the lotuses to Yeay Sophea!", Texts("Box"));
            Assert.Equal("?", Npc("yeay_sophea").Marker);

            StandAt(BesideSophea);
            TalkThrough();
            Assert.Equal(QuestState.Completed, quests.StateOf(lotus));
            Assert.Equal(50, GameSession.Instance.Data.coins);
            // The turn-in took all five lotuses and paid the 50-coin reward, and the next giver
            // now offers his quest.
            Assert.Equal(0, PlayerInventory.Count("lotus"));
            Assert.Equal("!", Npc("ta_vuthy").Marker);

            StandAt(BesideVuthy);
            TalkThrough();
            Collect("palm_sugar");
            Assert.Equal(QuestState.ReadyToTurnIn, quests.StateOf(sugar));
            StandAt(BesideVuthy);
            TalkThrough();
            // 50 coins from the first quest plus 80 from the second make 130. The krama comes as a
            // reward item, and the palm sugar is taken.
            Assert.Equal(130, GameSession.Instance.Data.coins);
            Assert.Equal(1, PlayerInventory.Count("krama"));
            Assert.Equal(0, PlayerInventory.Count("palm_sugar"));
            Assert.Contains("Received: Krama", Texts("Box"));
            Assert.True(quests.AllCompleted);
        }

        [Fact]
        public void TheHudShowsCoinsTheTrackerWithProgressAndTheToast()
        {
            // With the lotus quest accepted and one lotus picked, the HUD shows coins, guest save
            // status, the tracker with progress, and key help.
            Boot(fresh: true);
            Assert.Contains("Talk to Yeay Sophea", Texts("Label"));
            // Her quest's marker floats over Yeay Sophea.
            Assert.Contains("!", Texts("Label"));
            QuestManager.Instance.Accept(GameDatabase.Quest("lotus_offering"));
            StandAt(VillageBuilder.Pickups[0].at);

            var labels = Texts("Label");
            Assert.Contains("<color=#ffd75e>0</color> coins", labels);
            Assert.Contains("Guest · saved", labels);
            Assert.Contains("<b>A Lotus Offering</b>", labels);
            Assert.Contains("Pick lotus flowers at the pond: 1/5", labels);
            Assert.Contains("Lotus 1/5", Texts("Box"));
            Assert.Contains(labels, l => l.StartsWith("WASD / Arrows: move"));
            // The progress bar is a fifth of its 356-unit track.
            Assert.Contains(Engine.Drawn, i => i.Kind == "Texture" && Math.Abs(i.Rect.width - 356f / 5) < 0.01f);

            // With no dialogue controller the HUD still draws, key help included.
            typeof(DialogueController).GetProperty("Instance").SetValue(null, null);
            Frames(1);
            Assert.Contains(Texts("Label"), l => l.StartsWith("WASD / Arrows: move"));
        }

        [Fact]
        public void IOpensTheInventoryWithTheCarriedItemsNamesAndCounts()
        {
            Boot(fresh: true);
            Press("i");
            Assert.Contains("Your bag is empty. Help the villagers and you will find things!", Texts("Label"));
            Press("i");
            Assert.False(UIState.PanelOpen);

            PlayerInventory.Add("lotus", 2);
            PlayerInventory.Add("krama");
            Press("i");
            var labels = Texts("Label");
            Assert.Contains("<b>Inventory</b>", labels);
            Assert.Contains("<b>Lotus</b>  <color=#ffd75e>x2</color>", labels);
            Assert.Contains("<b>Krama</b>", labels);
            Assert.Contains(GameDatabase.Item("krama").description, labels);
            Assert.Contains("Lotus", Texts("Texture"));
            Assert.Contains("Krama", Texts("Texture"));
            Click("Close");
            Assert.False(UIState.PanelOpen);
        }

        [Fact]
        public void ABuildEnvironmentOfDevSelectsTheDevStageKeysAndUrl()
        {
            // The environment is read from a Resources text file and cached in static fields; here
            // the file says dev.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "BuildEnvironment.txt");
            File.WriteAllText(file, "dev\n");
            try
            {
                // Nulling the cached fields makes GameEnvironment read the file again on its next
                // access.
                SetStatic(typeof(GameEnvironment), "current", null);
                SetStatic(typeof(GameEnvironment), "apiUrl", null);
                Assert.Equal(ApiEnvironment.Dev, GameEnvironment.Current);
                Assert.Equal("khmer_adventure.dev.save", GameEnvironment.PrefsKey("save"));
                Assert.Equal("http://127.0.0.1:8000/api", GameEnvironment.ApiUrl);

                Boot(fresh: true);
                Assert.Contains(Texts("Label"), l => l.StartsWith("<color=#ffb347><b>DEV</b></color>"));
                Press("escape");
                Assert.Contains("Version 1.0.0 · DEV", Texts("Label"));
            }
            finally
            {
                // Deleting the file and clearing the cache give the tests that follow the
                // Production default; the asserts after finally check this.
                File.Delete(file);
                SetStatic(typeof(GameEnvironment), "current", null);
            }
            Assert.Equal(ApiEnvironment.Production, GameEnvironment.Current);
            Assert.Equal("khmer_adventure.save", GameEnvironment.PrefsKey("save"));
            // Parse trims and ignores case: blank or unknown text falls back to Production, and "
            // Staging " maps to Staging.
            Assert.Equal(ApiEnvironment.Production, GameEnvironment.Parse("  "));
            Assert.Equal(ApiEnvironment.Production, GameEnvironment.Parse("qa"));
            Assert.Equal(ApiEnvironment.Staging, GameEnvironment.Parse(" Staging "));
        }
    }

    public class QuestRuleTests
    {
        [Fact]
        public void QuestStateComesFromTheBackpackAndTurnInPaysOnlyWhenReadyAndOnce()
        {
            // The palm sugar quest stays locked until the lotus quest is done, so Accept on it
            // leaves it NotStarted, and only the lotus quest is tracked.
            Boot(fresh: true);
            var quests = QuestManager.Instance;
            var lotus = GameDatabase.Quest("lotus_offering");
            var sugar = GameDatabase.Quest("palm_sugar_sweets");

            Assert.True(quests.IsAvailable(lotus));
            Assert.False(quests.IsAvailable(sugar));
            Assert.Equal(new[] { lotus }, quests.Tracked);
            quests.Accept(sugar);
            Assert.Equal(QuestState.NotStarted, quests.StateOf(sugar));

            quests.Accept(lotus);
            quests.TurnIn(lotus);
            // Turning in with no lotuses pays nothing.
            Assert.Equal(0, GameSession.Instance.Data.coins);

            PlayerInventory.Add("lotus", 7);
            // Have is capped at the quest's count: holding 7 gives 5, which is enough for
            // ReadyToTurnIn.
            Assert.Equal(5, quests.Have(lotus));
            Assert.Equal(QuestState.ReadyToTurnIn, quests.StateOf(lotus));
            PlayerInventory.Remove("lotus", 3);
            // Removing 3 leaves 4 of 5, so the state is recomputed back to Active.
            Assert.Equal(QuestState.Active, quests.StateOf(lotus));
            // Known placeholders are filled (have 4, count 5, coins 50), an unknown one is left as
            // written, and a null template gives an empty string.
            Assert.Equal("4/5 for 50 {other}", quests.Format(lotus, "{have}/{count} for {coins} {other}"));
            Assert.Equal("", quests.Format(lotus, null));

            PlayerInventory.Add("lotus", 2);
            // With 6 held, the first turn-in takes 5 and pays 50, leaving 1; the second changes
            // nothing, as the quest is already Completed.
            quests.TurnIn(lotus);
            quests.TurnIn(lotus);
            Assert.Equal(50, GameSession.Instance.Data.coins);
            Assert.Equal(1, PlayerInventory.Count("lotus"));
            Assert.Equal(QuestState.Completed, quests.StateOf(lotus));
            Assert.Equal("Complete!", quests.TrackerText(lotus));

            // Done quests stay as the giver's fallback; the next one opens for its own giver.
            Assert.Same(lotus, quests.QuestFor("yeay_sophea"));
            Assert.Same(sugar, quests.QuestFor("ta_vuthy"));
            Assert.True(quests.IsAvailable(sugar));
            Assert.Null(quests.QuestFor("nobody"));
            // A pickup is refused once its quest is done.
            Assert.False(quests.TryPickUp("lotus_1", "lotus"));
        }

        [Fact]
        public void InventoryRemovesAllOrNothingAndDropsEmptyStacks()
        {
            Boot(fresh: true);
            // Add ignores zero and negative amounts, so the count stays 2.
            PlayerInventory.Add("lotus", 2);
            PlayerInventory.Add("lotus", 0);
            PlayerInventory.Add("lotus", -3);
            Assert.Equal(2, PlayerInventory.Count("lotus"));

            // Remove fails with no change when the stack is short or the item is absent.
            Assert.False(PlayerInventory.Remove("lotus", 3));
            Assert.False(PlayerInventory.Remove("krama", 1));
            Assert.Equal(2, PlayerInventory.Count("lotus"));

            // Removing a whole stack drops it from All, rather than leaving a zero-count entry.
            Assert.True(PlayerInventory.Remove("lotus", 2));
            Assert.Empty(PlayerInventory.All);
            Assert.Equal(0, PlayerInventory.Count("lotus"));
        }

        [Fact]
        public void TheDatabaseLoadsTheDataWithoutErrorsAndFallsBackForUnknownIds()
        {
            // Unloading the engine and nulling the cached quest list make GameDatabase load its
            // data again. An empty Printed result means nothing was logged while loading.
            Engine.Unload();
            SetStatic(typeof(GameDatabase), "quests", null);
            Assert.Equal("", Printed(() => Assert.Equal(2, GameDatabase.Quests.Count)));

            Assert.Equal("Lotus", GameDatabase.Item("lotus").name);
            // Unknown ids still give objects: an item named by its id, and an NPC with its id as
            // name and a single "..." idle line. An unknown quest gives null.
            Assert.Equal("mystery", GameDatabase.Item("mystery").name);
            var stranger = GameDatabase.Npc("stranger");
            Assert.Equal("stranger", stranger.name);
            Assert.Equal(new[] { "..." }, stranger.idle);
            Assert.Null(GameDatabase.Quest("mystery"));
        }
    }
}
