/*
 * Checks what carries over between runs and what the pause menu does: mute, player position,
 * loading of corrupt and version 1 saves, and the menu's resume, reset and quit. Restart and Boot
 * without fresh start the game again on the stored PlayerPrefs. So each test plays or writes the
 * save key, boots again, and checks what came back. DialogueTests drives the typewriter dialogue
 * directly through DialogueController.
 */
using KhmerAdventure.Audio;
using KhmerAdventure.Core;
using KhmerAdventure.UI;
using UnityEngine;
using Xunit;
using static KhmerAdventure.Tests.Harness;

namespace KhmerAdventure.Tests
{
    public class SessionTests
    {
        [Fact]
        public void MTogglesMuteAndTheSettingIsKeptForTheNextRun()
        {
            // Mute sets the listener volume to 0 and silences step sounds. The setting survives
            // Restart, and the menu's sound button toggles it just as M does.
            Boot(fresh: true);
            Assert.False(AudioManager.Muted);

            Press("m");
            Assert.True(AudioManager.Muted);
            Assert.Equal(0f, AudioListener.volume);
            Assert.Contains("Sound off (M)", Texts("Box"));
            // Unmuted, walking prints [sound] step lines, as the walk test checks; muted, none
            // appear.
            Assert.DoesNotContain("[sound]", Printed(() => Hold("d", 30)));

            Restart();
            Assert.True(AudioManager.Muted);
            Assert.Equal(0f, AudioListener.volume);

            Press("m");
            Assert.False(AudioManager.Muted);
            Assert.Equal(1f, AudioListener.volume);

            Press("escape");
            Click("Sound: On  [M]");
            Assert.True(AudioManager.Muted);
            Assert.Contains("Sound: Off  [M]", Texts("Button"));
        }

        [Fact]
        public void TheSaveWrittenAtQuitPutsThePlayerBackAtTheNextBoot()
        {
            Boot(fresh: true);
            Hold("d", 40);
            Vector2 walked = PlayerAt;
            Assert.NotEqual(GameSession.SpawnPoint, walked);

            Restart();
            // Compared to 3 decimal places rather than exactly.
            Assert.Equal(walked.x, PlayerAt.x, 3);
            Assert.Equal(walked.y, PlayerAt.y, 3);
        }

        [Fact]
        public void ACorruptSaveStartsANewGameAndAV1SaveIsUpgraded()
        {
            Boot(fresh: true);
            // This writes straight to the save key, so the next Boot loads this text and not a
            // save made by play.
            PlayerPrefs.SetString(SaveKey, "{ this is not json");
            PlayerPrefs.Save();
            Boot();
            // Unparseable JSON must not stop the boot: the game starts at the spawn with no
            // progress.
            Assert.Equal(GameSession.SpawnPoint, PlayerAt);
            Assert.False(GameSession.Instance.Data.HasProgress);

            // A version 1 save holds one quest_state and collected pickup ids, instead of a quest
            // list and an inventory.
            PlayerPrefs.SetString(SaveKey, "{\"quest_state\":\"ready_to_turn_in\",\"coins\":3,\"player_x\":1.5,\"player_y\":-2," +
                                           "\"collected_items\":[\"lotus_1\",\"lotus_3\"]}");
            PlayerPrefs.Save();
            Boot();
            var data = GameSession.Instance.Data;
            Assert.Equal(SaveData.CurrentVersion, data.version);
            Assert.Equal(new Vector2(1.5f, -2f), PlayerAt);
            var record = Assert.Single(data.quests);
            // The upgrade gives one lotus_offering record and rebuilds 2 lotuses from the two
            // collected ids. The record is Active although version 1 said ready to turn in, since
            // 2 lotuses are short of the 5 the quest needs.
            Assert.Equal(("lotus_offering", SaveData.Active), (record.id, record.state));
            var lotuses = Assert.Single(data.inventory);
            Assert.Equal(("lotus", 2), (lotuses.item_id, lotuses.qty));

            // A finished v1 quest brings no lotuses back.
            PlayerPrefs.SetString(SaveKey, "{\"quest_state\":\"completed\",\"collected_items\":[\"lotus_1\"]}");
            PlayerPrefs.Save();
            Boot();
            Assert.Equal(SaveData.Completed, Assert.Single(GameSession.Instance.Data.quests).state);
            Assert.Empty(GameSession.Instance.Data.inventory);
        }

        [Fact]
        public void EscOpensThePauseMenuResumeClosesItAndResetProgressStartsOver()
        {
            // Escape opens the menu with its buttons in this order, and movement is blocked while
            // it is up. Resume closes it, and Reset progress zeroes coins and returns the player
            // to the spawn.
            Boot(fresh: true);
            Press("escape");
            Assert.True(UIState.PanelOpen);
            Assert.Contains("<b>Paused</b>", Texts("Label"));
            Assert.Equal(new[] { "Resume", "Inventory", "Account", "Leaderboard", "Sound: On  [M]", "Reset progress", "Quit" },
                         Texts("Button"));

            // Play is blocked while the menu is up.
            Hold("d", 20);
            Assert.Equal(GameSession.SpawnPoint, PlayerAt);

            Click("Resume");
            Assert.False(UIState.PanelOpen);
            Assert.DoesNotContain("<b>Paused</b>", Texts("Label"));

            Hold("d", 20);
            GameSession.Instance.Data.coins = 30;
            Press("escape");
            Click("Reset progress");
            Assert.False(UIState.PanelOpen);
            Assert.Equal(0, GameSession.Instance.Data.coins);
            Assert.Equal(GameSession.SpawnPoint, PlayerAt);
            Assert.Contains("Progress reset", Texts("Box"));
        }

        [Fact]
        public void TheMenusQuitSavesAndEndsTheRun()
        {
            Boot(fresh: true);
            Hold("d", 20);
            Press("escape");
            // The position is read after Escape, so it is the one the menu's Quit should save.
            Vector2 walked = PlayerAt;
            Click("Quit");
            Assert.True(Engine.HasQuit);

            Boot();
            Assert.Equal(walked.x, PlayerAt.x, 3);
        }
    }

    public class DialogueTests
    {
        [Fact]
        public void TypewriterRevealsAPressFinishesTheLineAndTheLastPressRunsTheCallback()
        {
            Boot(fresh: true);
            var dialogue = DialogueController.Instance;
            int done = 0;
            dialogue.Show("Yeay Sophea", new[] { "Good morning, child.", "Bye." }, () => done++);
            Assert.True(UIState.BlocksGameplay);

            // 45 characters a second: 4 frames of 1/60 s show 3.
            Frames(4);
            Assert.Equal("Goo", dialogue.VisibleText);
            Assert.Contains("<color=#ffd75e><b>Yeay Sophea</b></color>", Texts("Label"));

            // Advance in the middle of a line completes it instead of moving on.
            dialogue.Advance();
            Assert.True(dialogue.LineFinished);
            Assert.Equal("Good morning, child.", dialogue.VisibleText);
            Frames(1);
            Assert.Contains("[E] continue", Texts("Label"));

            // Advance on a finished line starts the next one from empty. A second at 45 characters
            // per second covers the 4 characters of "Bye.".
            dialogue.Advance();
            Assert.Equal("", dialogue.VisibleText);
            Frames(60);
            Assert.Equal("Bye.", dialogue.VisibleText);
            Assert.Equal(0, done);

            // The last Advance closes the dialogue and runs the callback once; a further Advance
            // on the closed dialogue runs nothing.
            dialogue.Advance();
            Assert.False(dialogue.IsOpen);
            Assert.Equal(1, done);
            dialogue.Advance();
            Assert.Equal(1, done);
        }
    }
}
