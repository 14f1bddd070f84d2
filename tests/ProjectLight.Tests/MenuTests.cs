/*
 * Drives the main menu, its button groups, the credits and the finish screen with scripted key,
 * pointer and wait commands sent to the host. After the commands it checks UI state, the active
 * scene, save and settings files and the audio manager's event lists. Each test starts with
 * NewRun, some after first writing a save or settings file so the menu opens with a known slot
 * state. The static helpers only read state, and Ui is internal so PauseMenuTests can reach it
 * through its static import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsavia.Audio;
using Calsavia.ProjectLight;
using Calsavia.ProjectLight.Serializable;
using Calsavia.ProjectLight.UI;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Image = UnityEngine.UI.Image;

namespace ProjectLight.Tests
{
    // The main menu, credits and finish screen, from the host's start with keys.
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Event path under which the menu music is looked up in the audio manager; Volumes and two
        /// tests expect an instance to be playing under it.
        /// </summary>
        const string MenuMusic = "event:/Music/MainMenu";

        /// <summary>
        /// Looks the object up by name through Host.Find and returns its T component, with no check
        /// for a missing object.
        /// </summary>
        internal static T Ui<T>(string name) where T : Component
        {
            return Host.Find(name).GetComponent<T>();
        }

        static List<EventInstance> Sounds(string path)
        {
            // Reads the audio manager's private m_SoundEvents list through SceneKit.Get and keeps
            // only the instances with the given path, so the count is how many of that sound the
            // manager still tracks.
            return ((List<EventInstance>)SceneKit.Get(AudioManager.Instance, "m_SoundEvents")).Where(e => e.Path == path).ToList();
        }

        static float Volume(EventInstance e)
        {
            // FMOD returns the volume through an out parameter, and the call's result code is
            // ignored here.
            e.getVolume(out float v);
            return v;
        }

        static string Scene()
        {
            return SceneManager.GetActiveScene().name;
        }

        // What the game logs while the commands run.
        static string Log(params string[] lines)
        {
            // The console is swapped for a StringWriter only while the commands run, and finally
            // restores it so a failing command cannot leave later output going into this buffer.
            TextWriter old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Keys(lines);
            }
            finally
            {
                Console.SetOut(old);
            }
            return log.ToString();
        }

        static bool[] Active(params string[] names)
        {
            // Reads activeSelf rather than activeInHierarchy, so a group counts as shown by its
            // own flag even when a parent is hidden.
            return names.Select(n => Host.Find(n).activeSelf).ToArray();
        }

        [Fact]
        public void StartShowsTheMainGroupWithWhatCanBeUsed()
        {
            NewRun();
            Keys("wait 130");

            // Only the main group is shown, and with no save files Continue and Load Game are
            // disabled, so New Game holds the selection.
            Assert.Equal(new[] { true, false, false, false, false, false },
                Active("MainButtons", "NewGameButtons", "LoadGameButtons", "OptionsButtons", "CreditsButtons", "ConfirmButtons"));
            Assert.False(Ui<Button>("Continue").GetEnabled() || Ui<Button>("LoadGame").GetEnabled());
            Assert.True(Ui<Button>("NewGame").GetSelected());
            // Opening the menu writes the settings file when none exists.
            Assert.True(File.Exists("ProjectLight.LightConfig"));
            Assert.Equal(0f, Ui<Image>("Fader").canvasRenderer.GetAlpha());
            Assert.NotNull(AudioManager.Instance.GetMusic(MenuMusic));
            // Compared as one tuple, so a single assertion checks both the game state and that
            // play has not started.
            Assert.Equal((GameState.MAINMENU, false), (Toolbox.Instance.m_CurrentGameState, Toolbox.Instance.m_GameStart));
        }

        [Fact]
        public void KeysAndPointerMoveOverEnabledButtonsAndPress()
        {
            NewRun();
            // With Continue and Load Game disabled, one W from New Game lands on Feedback.
            Keys("wait 100", "W");
            Assert.True(Ui<Button>("Feedback").GetSelected());
            Keys("S 30");
            Assert.True(Ui<Button>("Credits").GetSelected());
            // The selection circle moves to the selected button's position.
            Assert.Equal(Host.Find("Credits").transform.position, Host.Find("SelectCircle").transform.position);
            // Each selection change plays a select sound, and four of them are tracked at this
            // point.
            Assert.Equal(4, Sounds("event:/UI/Select").Count);

            // A click on Options opens its group, and Backspace goes back to the main group.
            Keys("point Options", "Mouse0", "wait 30", "Backspace");
            Assert.Equal(new[] { true, false }, Active("MainButtons", "OptionsButtons"));

            Keys("Return");
            // Return shows the pressed colour at once but opens the New Game group only after the
            // wait, which the checks before and after it pin down.
            Assert.Equal(Ui<Button>("NewGame").m_PressedColor, Ui<Image>("NewGame").color);
            Assert.False(Host.Find("NewGameButtons").activeSelf);
            Keys("wait 30");
            Assert.True(Host.Find("NewGameButtons").activeSelf);
            // Two press sounds: the Options click and this Return.
            Assert.Equal(2, Sounds("event:/UI/Press").Count);
        }

        [Fact]
        public void NewGameInAnEmptySlotStartsTheLevel()
        {
            NewRun();
            // Return opens New Game, S moves from slot 0 to slot 1, and Return starts the game
            // there.
            Keys("wait 100", "Return", "wait 30", "S", "Return", "wait 200");

            Assert.True(SaveLoad.SAVEEXISTS(1));
            Assert.Equal(1, SaveLoad.LOADSETTINGS().m_CurrentSaveFile);
            // Play begins in save 1 at checkpoint 0, and the puzzle scene of the level is loaded.
            Assert.Equal((1, 0), (Toolbox.Instance.m_CurrentSaveGame, Toolbox.Instance.m_CurrentCheckpoint));
            Assert.True(SceneManager.GetSceneByName("Level_Puzzles").isLoaded);
        }

        [Fact]
        public void UsedSlotAsksBeforeItIsOverwritten()
        {
            // Slot 0 is given progress first so that New Game treats it as a used slot.
            SaveLoad.SAVEGAME(new GameSaveData { m_CurrentCheckpoint = 2, m_HighestCheckpoint = 2 }, 0);
            NewRun();
            Keys("wait 100", "Return", "wait 30");
            Assert.Equal("UsedSlotHover", Ui<Image>("NewGameSlot0").sprite.name);

            Keys("Return", "wait 30");
            Assert.True(Host.Find("ConfirmButtons").activeSelf);
            Assert.Equal("MainMenu", Scene());
            // Until the overwrite is confirmed the menu scene stays and slot 0 keeps its highest
            // checkpoint of 2.
            Assert.Equal(2, SaveLoad.LOADGAME(0).m_HighestCheckpoint);

            Keys("Return", "wait 200");
            Assert.Equal("Level", Scene());
            // Confirming replaces slot 0 with a fresh save whose highest checkpoint is 0.
            Assert.Equal(0, SaveLoad.LOADGAME(0).m_HighestCheckpoint);
        }

        [Fact]
        public void ContinueLoadsTheSlotOfTheSettingsAtItsCheckpoint()
        {
            SaveLoad.SAVEGAME(new GameSaveData { m_CurrentCheckpoint = 1, m_HighestCheckpoint = 1 }, 2);
            SaveLoad.SAVESETTINGS(new SettingsSaveData { m_CurrentSaveFile = 2 });
            NewRun();
            // With a save present the selection starts on Continue, so the first Return continues
            // the slot the settings name.
            Keys("wait 100", "Return", "wait 200");

            Assert.Equal((2, 1), (Toolbox.Instance.m_CurrentSaveGame, Toolbox.Instance.m_CurrentCheckpoint));
            // Checkpoint 1 places the player about 50 units along z.
            Assert.InRange(Toolbox.Instance.m_Player.transform.position.z, 49f, 51f);
        }

        [Fact]
        public void LoadGameOffersOnlySavedSlots()
        {
            SaveLoad.SAVEGAME(new GameSaveData(), 1);
            NewRun();
            // With a save the selection starts on Continue, so one S reaches Load Game.
            Keys("wait 100", "S", "Return", "wait 30");
            // Only slot 1 has a file, so it alone is enabled and takes the selection.
            Assert.Equal(new[] { false, true, false }, new[] { 0, 1, 2 }.Select(i => Ui<Button>("LoadGameSlot" + i).GetEnabled()));
            Assert.True(Ui<Button>("LoadGameSlot1").GetSelected());

            Keys("Return", "wait 200");
            // Loading a slot also makes it the current save file in the settings.
            Assert.Equal(1, SaveLoad.LOADSETTINGS().m_CurrentSaveFile);
            Assert.Equal(1, Toolbox.Instance.m_CurrentSaveGame);
            Assert.True(SceneManager.GetSceneByName("Level_Puzzles").isLoaded);
        }

        // The AudioManager's volumes, and the playing menu music's.
        static void Volumes(float sound, float music)
        {
            // Precision 3 compares to three decimal places, so a value reached by steps such as 1
            // - 0.1 - 0.1 still matches 0.8.
            Assert.Equal(sound, AudioManager.Instance.SoundVolume, 3);
            Assert.Equal(music, AudioManager.Instance.MusicVolume, 3);
            Assert.Equal(music, Volume(AudioManager.Instance.GetMusic(MenuMusic)), 3);
        }

        [Fact]
        public void OptionsApplyAtOnceAreSavedAndComeBackOnTheNextRun()
        {
            NewRun();
            // Expected quality index: one below the top level, which is names.Length - 1.
            int quality = QualitySettings.names.Length - 2;
            // Each A lowers the focused volume by 0.1 from the default of 1: two on sound give
            // 0.8, one on music gives 0.9.
            Keys("wait 100", "S", "Return", "wait 30", "A", "A", "S", "A");
            Volumes(0.8f, 0.9f);
            // Sound events already tracked take the new sound volume too.
            Assert.All(Sounds("event:/UI/Select"), e => Assert.Equal(0.8f, Volume(e), 3));

            // The next rows set resolution index 0, one lower quality and windowed mode, which
            // apply before anything is saved.
            Keys("S", "S", "A", "S", "A", "S", "Return", "wait 30");
            Assert.Equal((Screen.resolutions[0].width, quality, false), (Screen.width, QualitySettings.GetQualityLevel(), Screen.fullScreen));
            // Leaving Options with Backspace writes these values to the settings file.
            Keys("Backspace");
            SettingsSaveData saved = SaveLoad.LOADSETTINGS();
            Assert.Equal((0, quality, false), (saved.m_Resolution, saved.m_Quality, saved.m_Fullscreen));
            Assert.Equal(0.8f, saved.m_SoundVolume, 3);
            Assert.Equal(0.9f, saved.m_MusicVolume, 3);

            // The screen is set to full screen at 1920 by 1080 before the second run, so the
            // values seen afterwards must come from the settings file.
            Screen.SetResolution(1920, 1080, true);
            NewRun();
            Keys("wait 5");
            Volumes(0.8f, 0.9f);
            Assert.Equal((Screen.resolutions[0].width, quality, false), (Screen.width, QualitySettings.GetQualityLevel(), Screen.fullScreen));
            // Set back so later tests start from full screen at 1920 by 1080.
            Screen.SetResolution(1920, 1080, true);
        }

        [Fact]
        public void CreditsAndBack()
        {
            NewRun();
            Keys("wait 100", "point Credits", "Mouse0", "wait 30");
            Assert.Equal("Credits", Scene());
            // Escape leaves the credits scene for the main menu.
            Keys("Escape", "wait 5");
            Assert.Equal("MainMenu", Scene());
        }

        [Fact]
        public void ExitQuitsAndLinksOpen()
        {
            NewRun();
            // The pointer leaves Newsletter while it is pressed: a later click elsewhere presses nothing.
            string log = Log("wait 100", "point Newsletter", "Mouse0", "wait 5", "leave Newsletter", "wait 25", "Mouse0", "wait 30",
                "point Feedback", "Mouse0", "wait 30");
            // Splitting the log into lines and asserting a single match proves the newsletter link
            // opened once, from the first click; the click after the pointer left opened nothing.
            Assert.Single(log.Split('\n'), l => l.Contains("Opened URL: https://newsletter.example/signup"));
            Assert.Contains("Opened URL: https://feedback.example/form", log);

            Keys("point Exit", "Mouse0", "wait 30");
            // Exit requests the quit and records that it came from the menu.
            Assert.True(Application.QuitRequested);
            Assert.Equal(GameState.EXITFROMMENU, Toolbox.Instance.m_CurrentGameState);
        }

        [Fact]
        public void FinishScreenLinksAndReturnsToTheMenu()
        {
            NewRun();
            // The finish scene is loaded directly rather than reached through play.
            SceneManager.LoadScene("PrototypeFinish");
            string log = Log("wait 60", "Return", "wait 30", "S", "Return", "wait 30");
            // The finish screen plays the menu music.
            Assert.NotNull(AudioManager.Instance.GetMusic(MenuMusic));
            Assert.Contains("Opened URL: https://forms.example/feedback", log);
            Assert.Contains("Opened URL: http://newsletter.example/signup", log);

            // One more S and Return on the finish screen go back to the main menu.
            Keys("S", "Return", "wait 30");
            Assert.Equal("MainMenu", Scene());
        }
    }
}
