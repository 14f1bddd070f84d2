/*
 * Handles the in-game pause menu's buttons: resuming, opening the load and options groups, saving
 * changed volumes, and leaving to the main menu or the desktop. State changes go to the
 * PlayerMenuController on the same object. OnOptions takes a snapshot of the saved settings, the
 * volume handlers apply slider values to AudioManager and remember them, and OnReturnFromOptions
 * stores them in that snapshot and saves it.
 */
using Calsavia.Audio;
using Calsavia.ProjectLight.UI;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Calsavia.ProjectLight.Serializable;

namespace Calsavia.ProjectLight.Menu
{
	public class InGameFunctions : MonoBehaviour
	{
		private PlayerMenuController m_Controller;

		private float m_MasterVolume;
		private float m_MusicVolume;
		private float m_SoundVolume;

		private SettingsSaveData m_LastData;

        private void Awake()
        {
            m_Controller = GetComponent<PlayerMenuController>();

            // A negative save index means none is set, so the slot recorded in the settings is
            // used, falling back to 0 when that is also negative.
            if (Singleton<Toolbox>.Instance.m_CurrentSaveGame < 0)
            {
                SettingsSaveData data = SaveLoad.LOADSETTINGS();

                if (data.m_CurrentSaveFile < 0)
                    data.m_CurrentSaveFile = 0;

                Singleton<Toolbox>.Instance.m_CurrentSaveGame = data.m_CurrentSaveFile;
                Debug.LogWarning("Game was started without a current save file, using temporary save slot 0");
            }
        }

        #region In-Game menu

        public void OnResume()
		{
			m_Controller.TogglePaused();
		}

		public void OnLoadgame()
		{
			m_Controller.SetState(State.LOADGAME);

			GameSaveData data = SaveLoad.LOADGAME(Singleton<Toolbox>.Instance.m_CurrentSaveGame);

			CheckpointSlider slider = FindObjectOfType<CheckpointSlider>();

			// The slider's clamp is set to the highest checkpoint reached before its value is set
			// to the current one.
			slider.SetClampValue(data.m_HighestCheckpoint);
			slider.SetHorizontalValue(data.m_CurrentCheckpoint);
		}

		public void OnReturnToMenu()
		{
			m_Controller.SetState(State.MAIN);
		}

		public void OnReturnFromOptions()
		{
			// m_LastData is set only by OnOptions, so returning without having opened options just
			// logs a warning.
			if (m_LastData != null)
			{
                m_LastData.m_MasterVolume = m_MasterVolume;
				m_LastData.m_SoundVolume = m_SoundVolume;
				m_LastData.m_MusicVolume = m_MusicVolume;

				SaveLoad.SAVESETTINGS(m_LastData);
			}
			else
			{
				Debug.LogWarning("Settingssave data was null when returning from options menu!");
			}
		}

		public void OnOptions()
		{
			m_Controller.SetState(State.OPTIONS);

            m_LastData = SaveLoad.LOADSETTINGS();

			m_MasterVolume = m_LastData.m_MasterVolume;
			m_SoundVolume = m_LastData.m_SoundVolume;
			m_MusicVolume = m_LastData.m_MusicVolume;
		}

		public void OnSoundVolumeChanged(Slider slider)
		{
			// The field keeps the raw slider value while AudioManager gets it clamped to 0..1; for
			// example, 1.2 is stored as 1.2 and applied as 1.0.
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

		public void OnExitToMenu()
		{
			StartCoroutine(LoadMenuSequence(1.5f));
		}

		private IEnumerator LoadMenuSequence(float time)
		{
			// Menu input is blocked during the fade. The wait uses real time, so it runs even when
			// Time.timeScale is 0.
			Singleton<Toolbox>.Instance.m_AllowMenuInput = false;

			FindObjectOfType<ImageFader>().Fade(time, 0.0f, 1.0f);

			yield return new WaitForSecondsRealtime(time);

			Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.LOADING;
			Singleton<Toolbox>.Instance.TogglePaused();
			AudioManager.Instance.StopAllMusic();
		    AudioManager.Instance.StopAllSound();

			SceneManager.LoadScene("MainMenu");
		}

		public void OnExitToDesktop()
		{
            Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.EXITFROMGAME;

			HelperFunctions.QUIT();
		}

        #endregion //In-Game menu
    }
}
