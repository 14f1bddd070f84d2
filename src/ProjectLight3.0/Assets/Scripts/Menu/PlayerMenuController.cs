/*
 * Drives the in-game pause menu: it switches between the main, load and options pages, shows the
 * pause panel while paused and fades out a checkpoint load screen. Awake fills the element lists
 * that Start later uses for option defaults and hiding pages. Pause, load-screen and input-lock
 * flags live on the shared Toolbox singleton, and Update ignores all input while m_AllowMenuInput
 * is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Calsavia.ProjectLight.Serializable;
using Calsavia.ProjectLight.UI;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Menu
{
	public class PlayerMenuController : BaseControllerInput
	{
		[Header("Current pause menu state")]
		[SerializeField] private PauseMenuState m_PauseState;

		[Header("Loading variables")]
		[SerializeField] private Image m_CheckpointImage;

		private GameObject m_PausePanel;
		private GameObject m_CheckpointLoadScreen;

		/// <summary>
		/// Filled in Awake from the named menu objects; the parent of element 0 stands for the
		/// whole page.
		/// </summary>
		private List<BaseUI> m_PauseElements = new List<BaseUI>();
		private List<BaseUI> m_LoadElements = new List<BaseUI>();
		private List<BaseUI> m_OptionsElements = new List<BaseUI>();

		private void Awake()
		{
			m_SelectionCircle = GameObject.Find("SelectCircle");

			SetupList(ref m_PauseElements, "PauseMenu");
			SetupList(ref m_LoadElements, "LoadGameMenu");
			SetupList(ref m_OptionsElements, "OptionsMenu");
		}

		protected override void Start()
		{
			base.Start();

			SetCurrentElementFirst();

			m_PausePanel = transform.Find("PausePanel").gameObject;
			m_PausePanel.SetActive(false);
			
			m_CheckpointLoadScreen = transform.Find("CheckpointLoadScreen").gameObject;

			// After a checkpoint load from the menu, the load screen stays up and the screen fader
			// is disabled; otherwise the load screen is hidden at once.
			if (!Singleton<Toolbox>.Instance.m_LoadedMenuCheckpoint)
			{
				m_CheckpointLoadScreen.SetActive(false);
			}
			else
			{
				FindObjectOfType<ImageFader>().SetEnabled(false);
			
				if (Singleton<Toolbox>.Instance.m_LoadScreenSprite)
				{
					m_CheckpointImage.sprite = Singleton<Toolbox>.Instance.m_LoadScreenSprite;
				}
				else
				{
					Debug.LogWarning("No checkpoint sprite was found in the toolbox!");
				}
			}

			SetOptionsStandard(SaveLoad.LOADSETTINGS());
			DisableMenus();
			SetState(GameState.INGAME);
		}

		/// <summary>
		/// Without a menu checkpoint, this fades the image and unlocks input right away; otherwise
		/// the coroutine unlocks input only after the load screen has faded.
		/// </summary>
		public void FadeOutImages()	
		{
			if (!Singleton<Toolbox>.Instance.m_LoadedMenuCheckpoint)
			{
				ImageFader fader = FindObjectOfType<ImageFader>();
				fader.Fade(2.5f, 1f, 0f);

				Singleton<Toolbox>.Instance.m_AllowMenuInput = true;
				Singleton<Toolbox>.Instance.m_LoadedCheckpoint = false;
			}
			else
			{
				StartCoroutine(CheckpointScreenSequence());
			}
		}

		/// <summary>
		/// The waits and fades ignore time scale, so this still runs while time is stopped. It
		/// holds for 0.5 s, fades for 1 s, then clears the flags and hides the screen, about 1.5 s
		/// in all.
		/// </summary>
		private IEnumerator CheckpointScreenSequence()
		{
			Image[] images = m_CheckpointLoadScreen.GetComponentsInChildren<Image>();

			yield return new WaitForSecondsRealtime(0.5f);

			float time = 1f;
			for(int i = 0; i < images.Length; ++i)
			{
				images[i].CrossFadeAlpha(0f, time, true);
			}

			yield return new WaitForSecondsRealtime(time);

			Singleton<Toolbox>.Instance.m_AllowMenuInput = true;
			Singleton<Toolbox>.Instance.m_LoadedCheckpoint = false;
			Singleton<Toolbox>.Instance.m_LoadedMenuCheckpoint = false;

			m_CheckpointLoadScreen.SetActive(false);
		}

		private void DisableMenus()
		{
			// Indexing [0] needs each list to hold at least one element, or it throws.
			m_LoadElements[0].transform.parent.gameObject.SetActive(false);
			m_OptionsElements[0].transform.parent.gameObject.SetActive(false);
		}

		protected override void Update()
		{
			if (Singleton<Toolbox>.Instance.m_AllowMenuInput)
			{
				PauseUpdate();

				// PauseUpdate runs whenever input is allowed; base navigation runs only while
				// paused.
				if (Singleton<Toolbox>.Instance.m_CurrentGameState.Equals(GameState.PAUSED))
				{
					base.Update();
				}
			}
		}

		public override void TogglePaused()
		{
			Singleton<Toolbox>.Instance.TogglePaused();
			
			bool isPaused = Singleton<Toolbox>.Instance.GetPaused();
			var input = new Calsavia.ProjectLight.Input.BaseCompoundInputclass();

			input.SetCursorVisibility(isPaused ? Calsavia.Input.Internal.KeyboardAndMouse.ShowCursorState.Show : Calsavia.Input.Internal.KeyboardAndMouse.ShowCursorState.Hide);
			Debug.Log(isPaused ? "Game paused" : "Game unpaused");

			// Unpausing returns the menu to its main page, so the next pause opens there.
			if(!isPaused)
			{
				SetState(State.MAIN);
			}

			// The highlight is cleared before the panel toggles, and on pause the first element is
			// reselected.
			m_CurrentUIElement.OnDeselected();
			
			m_PausePanel.SetActive(isPaused);
			Singleton<Toolbox>.Instance.m_CurrentGameState = isPaused ? GameState.PAUSED : GameState.INGAME;
			
			if(isPaused)
				SetCurrentElementFirst();
		}

		protected override int GetStateIndex()
		{
			return (int) m_PauseState;
		}

		public override void SetState(GameState newState)
		{
			Singleton<Toolbox>.Instance.m_CurrentGameState = newState;
		}

		public override void SetState(State newstate)
		{
			switch(newstate)
			{
				case State.MAIN:
					{
						if (m_PauseState != PauseMenuState.MAIN)
							SetStateInternal(PauseMenuState.MAIN);
						break;
					}
				case State.NEWGAME:
					break;
				case State.LOADGAME:
					{
						if (m_PauseState != PauseMenuState.LOADGAME)
							SetStateInternal(PauseMenuState.LOADGAME);
						break;
					}
				case State.OPTIONS:
					{
						if(m_PauseState != PauseMenuState.OPTIONS)
							SetStateInternal(PauseMenuState.OPTIONS);
						break;
					}
				case State.CREDITS:
					break;
				case State.CONFIRM:
					break;
			}
		}

		/// <summary>
		/// Hides the old page's parent and shows the new one, then reselects the first element.
		/// Going from options back to main also runs the InGameFunctions return hook.
		/// </summary>
		private void SetStateInternal(PauseMenuState newState)
		{
			if(m_PauseState != newState)
			{
				if (m_PauseState == PauseMenuState.OPTIONS && newState == PauseMenuState.MAIN)
				{
					FindObjectOfType<InGameFunctions>().OnReturnFromOptions();
				}

				GetElementParent((int)m_PauseState).SetActive(false);
				m_PauseState = newState;
				GetElementParent((int)m_PauseState).SetActive(true);

				SetCurrentElementFirst();
			}
		}

		public void SetOptionsStandard(SettingsSaveData data)
		{
			// Element 0 takes the sound volume, 1 the music volume and 2 the master volume, so the
			// list needs at least three entries in that order.
			m_OptionsElements[0].SetDefaultValue(data.m_SoundVolume);
			m_OptionsElements[1].SetDefaultValue(data.m_MusicVolume);
			m_OptionsElements[2].SetDefaultValue(data.m_MasterVolume);
		}
	}
}
