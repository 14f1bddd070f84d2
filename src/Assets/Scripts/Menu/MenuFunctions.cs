/*
 * Implements the main menu's button actions on the object that also holds MenuController.
 * Navigation buttons call SetState. New, loaded and continued games write the chosen slot into the
 * settings save and the Toolbox; LoadLevelSequence then fades to black and loads the level scene.
 * OnOptions takes a snapshot of the saved settings, and the change handlers update the mirrored
 * fields as sliders and the checkbox change. OnReturnToMenuOptions, called by MenuController when
 * options go back to main, writes those fields into the snapshot and saves it.
 */
using Calsavia.Audio;
using Calsavia.ProjectLight.UI;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Calsavia.ProjectLight.Serializable;

namespace Calsavia.ProjectLight.Menu
{
	[RequireComponent(typeof(MenuController))]
	public class MenuFunctions : MonoBehaviour
	{
        private MenuController m_Controller;

		/// <summary>
		/// Title object, hidden while the options group is shown.
		/// </summary>
		private GameObject m_TitleObject;

        /// <summary>
        /// Slot chosen in the new-game group, kept so that the confirm step can overwrite it
        /// through OnNewGamePure.
        /// </summary>
        private int m_LastSaveSlot;
        private SettingsSaveData m_LastData;

        [Header("Level to load from menu")]
        [SerializeField] private string m_Level = "asdf";

	    [Header("Credits scene to load from menu")]
	    [SerializeField]
        private string m_CreditsScene = "Credits";

        private float m_MusicVolume = 1.0f;
		private float m_SoundVolume = 1.0f;
		private float m_MasterVolume = 1.0f;

		/// <summary>
		/// Settings mirrored from m_LastData while options are open; -1 is the value before
		/// OnOptions has loaded them.
		/// </summary>
		private int m_Resolution = -1;
		private int m_Quality = -1;
		private bool m_Fullscreen = true;

        private void Awake()
        {
            m_Controller = GetComponent<MenuController>();
            m_TitleObject = GameObject.Find("Title");
        }

        private void Start()
        {
            // Fades the overlay from opaque to clear over 2.5 s while already accepting menu
            // input.
            FindObjectOfType<ImageFader>().Fade(2.5f, 1.0f, 0.0f);
            Singleton<Toolbox>.Instance.m_AllowMenuInput = true;
        }

        #region Specific button functions

        public void OnNewGame()
		{
			m_Controller.SetState(State.NEWGAME);
		}

		public void OnNewGameSelect(int slot)
		{
			// An occupied slot asks for confirmation first; an empty one starts at once.
			if (SaveLoad.SAVEEXISTS(slot))
			{
				m_LastSaveSlot = slot;
				m_Controller.SetState(State.CONFIRM);
			}
			else
			{
				m_LastSaveSlot = slot;
				OnNewGamePure();
			}
		}

		public void OnNewGamePure()
		{
		    // Overwrites the slot with fresh save data, makes it the current save file in the
		    // settings and the Toolbox, and starts from checkpoint 0.
		    Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.LOADING;

            GameSaveData data = new GameSaveData();
			SaveLoad.SAVEGAME(data, m_LastSaveSlot);

            SettingsSaveData settings_data = SaveLoad.LOADSETTINGS();
            settings_data.m_CurrentSaveFile = m_LastSaveSlot;
            SaveLoad.SAVESETTINGS(settings_data);

            Singleton<Toolbox>.Instance.m_CurrentSaveGame = m_LastSaveSlot;
		    Singleton<Toolbox>.Instance.m_CurrentCheckpoint = 0;

            StartCoroutine(LoadLevelSequence(m_Level));
        }

		public void OnLoadGameSelect(int slot)
		{
			// A slot with no save does nothing.
			if (SaveLoad.SAVEEXISTS(slot))
			{
				Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.LOADING;

				GameSaveData data = SaveLoad.LOADGAME(slot);

				SettingsSaveData settings_data = SaveLoad.LOADSETTINGS();
				settings_data.m_CurrentSaveFile = slot;
				SaveLoad.SAVESETTINGS(settings_data);

				Singleton<Toolbox>.Instance.m_CurrentSaveGame = slot;
				Singleton<Toolbox>.Instance.m_CurrentCheckpoint = data.m_CurrentCheckpoint;

                StartCoroutine(LoadLevelSequence(m_Level));
            }
        }

		public void OnContinue()
		{
            SettingsSaveData settings_data = SaveLoad.LOADSETTINGS();

			Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.LOADING;

			// Uses the slot that the settings last recorded as current.
			GameSaveData data = SaveLoad.LOADGAME(settings_data.m_CurrentSaveFile);

			Singleton<Toolbox>.Instance.m_CurrentSaveGame = settings_data.m_CurrentSaveFile;
			Singleton<Toolbox>.Instance.m_CurrentCheckpoint = data.m_CurrentCheckpoint;

            StartCoroutine(LoadLevelSequence(m_Level));
		}

		private IEnumerator LoadLevelSequence(string levelname)
		{
            float time = 1.5f;

            // Blocks menu input for the 1.5 s fade; WaitForSecondsRealtime ignores Time.timeScale.
            Singleton<Toolbox>.Instance.m_AllowMenuInput = false;

            FindObjectOfType<ImageFader>().Fade(time, 0.0f, 1.0f);

            yield return new WaitForSecondsRealtime(time);

            AudioManager.Instance.StopAllMusic();
		    AudioManager.Instance.StopAllSound();

            SceneManager.LoadScene(levelname);
        }

		public void OnLoadGame()
		{
			m_Controller.SetState(State.LOADGAME);
        }

        public void OnOptions()
        {
            m_TitleObject.SetActive(false);

            m_Controller.SetState(State.OPTIONS);

            m_LastData = SaveLoad.LOADSETTINGS();
            m_MusicVolume = m_LastData.m_MusicVolume;
            m_SoundVolume = m_LastData.m_SoundVolume;
            m_MasterVolume = m_LastData.m_MasterVolume;

            m_Resolution = m_LastData.m_Resolution;
			m_Quality = m_LastData.m_Quality;
			m_Fullscreen = m_LastData.m_Fullscreen;
        }

	    public void OnCredits()
	    {
            SceneManager.LoadScene(m_CreditsScene);
	    }

		public void OnReturnToMenu()
		{
			m_Controller.SetState(State.MAIN);
		}

		public void OnReturnToMenuOptions()
		{
			m_TitleObject.SetActive(true);

			// m_LastData comes from OnOptions, which must have run before this call.
			m_LastData.m_MusicVolume = m_MusicVolume;
			m_LastData.m_SoundVolume = m_SoundVolume;
			m_LastData.m_MasterVolume = m_MasterVolume;

			m_LastData.m_Resolution = m_Resolution;
			m_LastData.m_Quality = m_Quality;
			m_LastData.m_Fullscreen = m_Fullscreen;

			SaveLoad.SAVESETTINGS(m_LastData);
		}

		public void OnExit()
		{
            Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.EXITFROMMENU;

            HelperFunctions.QUIT();
        }

		public void OnNewsLetter()
		{
			// Opens a web page in the default browser.
			Application.OpenURL("https://newsletter.example/signup");
		}

		#endregion //Specific button functions

		public void OnVolumeChanged(Slider slider)
		{
			AudioManager.Instance.SoundVolume = Mathf.Clamp(m_SoundVolume = slider.GetHorizontalValue(), 0.0f, 1.0f);
		}

		public void OnMusicVolumeChanged(Slider slider)
		{
			AudioManager.Instance.MusicVolume = Mathf.Clamp(m_MusicVolume = slider.GetHorizontalValue(), 0.0f, 1.0f);
		}

		public void OnMasterVolumeChanged(Slider slider)
		{
			AudioManager.Instance.MasterVolume = Mathf.Clamp(m_MasterVolume = slider.GetHorizontalValue(), 0.0f, 1.0f);
		}

		public void OnResolutionChanged(Slider slider)
		{
			// The cast truncates; for example, 2.9 becomes 2.
			m_Resolution = (int)slider.GetHorizontalValue();
		}

		public void OnQualityChanged(Slider slider)
		{
			m_Quality = (int)slider.GetHorizontalValue();
		}

		public void OnFullscreenChanged(Checkbox box)
		{
			m_Fullscreen = box.GetChecked();
		}

		/// <summary>
		/// Redirects to web form for feedback
		/// </summary>
		public void Feedback()
		{
			Application.OpenURL("https://feedback.example/form");
		}
	}
}
