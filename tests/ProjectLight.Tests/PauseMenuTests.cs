/*
 * Starts a game from the main menu with key commands, pauses it with Escape and goes through the
 * pause menu's rows, using MenuTests' Ui helper through a static import. Time scale, the pause
 * panel, cursor visibility and game state are read together as tuples. The second test writes slot
 * 0 with current checkpoint 1 and highest 2 and points the settings at it first, so Continue loads
 * checkpoint 1 and the checkpoint slider has one step to move.
 */
using Calsavia.Audio;
using Calsavia.ProjectLight;
using Calsavia.ProjectLight.Serializable;
using Calsavia.ProjectLight.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static ProjectLight.Tests.MenuTests;
using Image = UnityEngine.UI.Image;

namespace ProjectLight.Tests
{
    // The level's pause menu, from a game started at the main menu.
    public class PauseMenuTests : GameTest
    {
        [Fact]
        public void PauseStopsTimeSavesOptionsResumesAndQuits()
        {
            NewRun();
            // Two Returns go through New Game into slot 0; Escape then pauses the level.
            Keys("wait 100", "Return", "wait 60", "Return", "wait 200", "Escape", "mouse 5 5", "S", "W");
            // Pausing stops time at scale 0, shows the panel and cursor and sets the PAUSED state.
            Assert.Equal((0f, true, true, GameState.PAUSED),
                (Time.timeScale, Host.Find("PausePanel").activeSelf, Cursor.visible, Toolbox.Instance.m_CurrentGameState));

            Keys("S", "S", "Return", "wait 30", "A", "Backspace");
            // One A in the pause options lowers the sound volume from 1 to 0.9, and leaving with
            // Backspace saves it.
            Assert.Equal(0.9f, AudioManager.Instance.SoundVolume, 3);
            Assert.Equal(0.9f, SaveLoad.LOADSETTINGS().m_SoundVolume, 3);

            Keys("Return", "wait 30", "W");
            // Resume restores time scale 1, hides the panel and the cursor and returns to INGAME.
            Assert.Equal((1f, false, false, GameState.INGAME),
                (Time.timeScale, Host.Find("PausePanel").activeSelf, Cursor.visible, Toolbox.Instance.m_CurrentGameState));

            // Four S reach the quit row of the pause menu.
            Keys("Escape", "wait 5", "S", "S", "S", "S", "Return", "wait 30");
            Assert.True(Application.QuitRequested);
            Assert.Equal(GameState.EXITFROMGAME, Toolbox.Instance.m_CurrentGameState);
        }

        [Fact]
        public void LoadSliderStopsAtTheHighestCheckpointAndReloadsItBehindTheLoadScreen()
        {
            SaveLoad.SAVEGAME(new GameSaveData { m_CurrentCheckpoint = 1, m_HighestCheckpoint = 2 }, 0);
            SaveLoad.SAVESETTINGS(new SettingsSaveData { m_CurrentSaveFile = 0 });
            NewRun();
            Keys("wait 100", "Return", "wait 250", "Escape", "wait 5", "S", "Return", "wait 30");
            var slider = Ui<CheckpointSlider>("Checkpoint");
            // The slider starts at the current checkpoint, 1, and three D presses stop at the
            // highest, 2.
            Assert.Equal(1f, slider.GetHorizontalValue());
            Keys("D", "D", "D");
            Assert.Equal(2f, slider.GetHorizontalValue());

            Keys("Return", "wait 60");
            Assert.True(Host.Find("CheckpointLoadScreen").activeSelf);
            Assert.Same(Toolbox.Instance.m_LoadScreenSprite, Ui<Image>("CheckpointImage").sprite);
            // The save's current checkpoint is already 2 while the load screen, showing the
            // toolbox's load sprite, still covers the reload.
            Assert.Equal(2, SaveLoad.LOADGAME(0).m_CurrentCheckpoint);
            Keys("wait 100");
            Assert.False(Host.Find("CheckpointLoadScreen").activeSelf);
            Assert.True(SceneManager.GetSceneByName("Level_EyeDoor").isLoaded);
            // Checkpoint 2 loads the eye-door scene and places the player about 84 along z.
            Assert.InRange(Toolbox.Instance.m_Player.transform.position.z, 83f, 85f);

            Keys("Escape", "wait 5", "S", "S", "S", "Return", "wait 150");
            // Going back to the main menu from the pause menu leaves time scale at 1, not the
            // paused 0.
            Assert.Equal(("MainMenu", 1f), (SceneManager.GetActiveScene().name, Time.timeScale));
        }
    }
}
