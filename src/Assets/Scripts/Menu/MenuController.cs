/*
 * Drives the main menu. It collects six element groups, one per State, applies saved settings on
 * first launch, hides every group except the main buttons, and keeps one group visible at a time
 * as SetState switches between them. Navigation comes from BaseControllerInput, and GetStateIndex
 * casts m_State, so the group order in Awake must match State's numeric order. Input is processed
 * only while the Toolbox allows menu input.
 */
using Calsavia.Audio;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.UI;
using System.Collections.Generic;
using Calsavia.ProjectLight.Serializable;
using UnityEngine;

namespace Calsavia.ProjectLight.Menu
{
    public class MenuController : BaseControllerInput
    {   
        [Header("Current menu state")]
        public State m_State;

        private ResolutionSlider m_ResolutionSlider;
        private GraphicsQualitySlider m_GraphicsSlider;
        private FullscreenCheckbox m_FullscreenCheckbox;

        private List<BaseUI> m_MainElements = new List<BaseUI>();
        private List<BaseUI> m_NewGameElements = new List<BaseUI>();
        private List<BaseUI> m_LoadGameElements = new List<BaseUI>();
        private List<BaseUI> m_OptionsElements = new List<BaseUI>();
        private List<BaseUI> m_CreditsElements = new List<BaseUI>();
        private List<BaseUI> m_ConfirmElements = new List<BaseUI>();

        private void Awake()
        {
            // FindObjectOfType returns only active objects, so these widgets must be active at
            // Awake.
            m_ResolutionSlider = FindObjectOfType<ResolutionSlider>();
            m_GraphicsSlider = FindObjectOfType<GraphicsQualitySlider>();
            m_FullscreenCheckbox = FindObjectOfType<FullscreenCheckbox>();

            m_SelectionCircle = GameObject.Find("SelectCircle");

            // This order sets each group's index in m_UIElements, which GetStateIndex and
            // GetElementParent reach by casting State. All groups must still be active here, since
            // Start hides them afterwards.
            SetupList(ref m_MainElements, "MainButtons");
            SetupList(ref m_NewGameElements, "NewGameButtons");
            SetupList(ref m_LoadGameElements, "LoadGameButtons");
            SetupList(ref m_OptionsElements, "OptionsButtons");
            SetupList(ref m_CreditsElements, "CreditsButtons");
            SetupList(ref m_ConfirmElements, "ConfirmButtons");
        }

        protected override void Start()
        {
            base.Start();

            SettingsSaveData settingsdata = SaveLoad.LOADSETTINGS();

            if (Singleton<Toolbox>.Instance.m_GameStart)
            {
                Debug.Log("Game initializing, checking and setting standard save values");

                // A settings file that points at a missing save slot is reset to -1 and saved
                // again.
                if (settingsdata.HasSaveFile() && !SaveLoad.SAVEEXISTS(settingsdata.m_CurrentSaveFile))
                {
                    settingsdata.m_CurrentSaveFile = -1;
                    SaveLoad.SAVESETTINGS(settingsdata);

                    Debug.LogWarning("Settings had a gamesave file that could not be found, resetting");
                }

                if (!settingsdata.HasSetQuality())
                {
                    // Highest quality index; for example, six quality names give level 5.
                    var max_quality_level = QualitySettings.names.Length - 1;
                    QualitySettings.SetQualityLevel(max_quality_level);
                    
                    Debug.LogWarning("No quality settings set, defaulting to: " + QualitySettings.GetQualityLevel());
                }

                Debug.Log("Setting saved volume");
                AudioManager.Instance.SoundVolume = settingsdata.m_SoundVolume;
                AudioManager.Instance.MusicVolume = settingsdata.m_MusicVolume;
                AudioManager.Instance.MasterVolume = settingsdata.m_MasterVolume;

                // Cleared so that later returns to this scene skip the first-launch defaults.
                Singleton<Toolbox>.Instance.m_GameStart = false;
            }

            SetOptionsStandard(settingsdata);

            SaveLoadButton[] buttons = FindObjectsOfType<SaveLoadButton>();

            foreach (var button in buttons)
            {
                // Each save button is active only when a save exists for its own ID.
                button.SetActive(SaveLoad.SAVEEXISTS(button.GetID()));
            }

            DisableMenus();

            // The first main element is enabled only when the settings name a save file, and the
            // third only when slot 0, 1 or 2 holds a save. This runs before SetCurrentElementFirst
            // so that a disabled first element is skipped.
            m_MainElements[0].SetEnabled(settingsdata.HasSaveFile());
            m_MainElements[2].SetEnabled(SaveLoad.SAVEEXISTS(0) || SaveLoad.SAVEEXISTS(1) || SaveLoad.SAVEEXISTS(2));

            SetCurrentElementFirst();

            // Restores normal time scale on entering the menu.
            Time.timeScale = 1.0f;
            Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.MAINMENU;

            Singleton<EventManager>.Instance.MainMenuMusic();
        }

        private void DisableMenus()
        {
            // Hides every group except the main buttons, through each group's parent object.
            m_NewGameElements[0].transform.parent.gameObject.SetActive(false);
            m_LoadGameElements[0].transform.parent.gameObject.SetActive(false);
            m_OptionsElements[0].transform.parent.gameObject.SetActive(false);
            m_CreditsElements[0].transform.parent.gameObject.SetActive(false);
            m_ConfirmElements[0].transform.parent.gameObject.SetActive(false);
        }

		public void SetOptionsStandard(SettingsSaveData data)
		{
			m_OptionsElements[0].SetDefaultValue(data.m_SoundVolume);
			m_OptionsElements[1].SetDefaultValue(data.m_MusicVolume);
			m_OptionsElements[2].SetDefaultValue(data.m_MasterVolume);

            m_FullscreenCheckbox.SetStandard(data);
            m_ResolutionSlider.SetStandard(data);
            m_GraphicsSlider.SetStandard(data);
        }

		protected override void Update()
		{
            // MenuFunctions clears this flag while a scene load fades out, which stops navigation
            // during the fade. PauseUpdate runs before base.Update.
            if (Singleton<Toolbox>.Instance.m_AllowMenuInput)
            {
                PauseUpdate();

                base.Update();
            }
		}

		protected override int GetStateIndex()
		{
			return (int)m_State;
		}

		public override void SetState(State newState)
		{
			if (newState != m_State)
			{
                // Leaving options for the main group saves the options snapshot through
                // MenuFunctions.
                if (m_State == State.OPTIONS && newState == State.MAIN)
                {
                    FindObjectOfType<MenuFunctions>().OnReturnToMenuOptions();
                }

			    if (m_State == State.CONFIRM && newState == State.MAIN)
			        GetElementParent((int)State.NEWGAME).SetActive(false);

                GameObject old_parent = GetElementParent((int)m_State);
			    GameObject new_parent = GetElementParent((int)newState);

			    // The new-game group stays visible under the next group, such as the confirm
			    // group, and is hidden only when going to main. The check above hides it when
			    // confirm returns to main.
			    if (old_parent.name != "NewGameButtons" || new_parent.name == "MainButtons")
			        old_parent.SetActive(false);

				m_State = newState;
				GetElementParent((int)m_State).SetActive(true);

                // Every state change restarts selection at the first enabled element of the new
                // group.
                SetCurrentElementFirst();
			}
		}

		public override void TogglePaused()
		{
			//Not used on the menu controller
		}
    }
}
