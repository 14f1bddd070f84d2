/*
 * Runs the end-of-prototype menu: on start it plays menu music, starts the image fader, allows
 * menu input and selects the first button under PrototypeButtons. Feedback and Newsletter open
 * external pages, and LoadMenu lets all music and sound fade out before loading MainMenu.
 */
using System.Collections.Generic;
using Calsavia.ProjectLight.Menu;
using Calsavia.ProjectLight.UI;
using Calsavia.Audio;
using Calsavia.ProjectLight.Event;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PrototypeFinishMenu : BaseControllerInput
{
	private List<BaseUI> m_Buttons = new List<BaseUI>();

	protected override void Start()
	{
		base.Start();

		Singleton<EventManager>.Instance.MainMenuMusic();

		m_SelectionCircle = transform.Find("SelectionCircle").gameObject;

		FindObjectOfType<ImageFader>().Fade(1f, 1f, 0f);

		Singleton<Toolbox>.Instance.m_AllowMenuInput = true;

		SetupList(ref m_Buttons, "PrototypeButtons");
		SetCurrentElementFirst();
	}

	public void Feedback()
	{
		Application.OpenURL("https://forms.example/feedback");
	}

	public void Newsletter()
	{
		Application.OpenURL("http://newsletter.example/signup");
	}

	public void LoadMenu()
	{
		AudioManager.Instance.StopAllMusic(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		AudioManager.Instance.StopAllSound(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

		SceneManager.LoadScene("MainMenu");
	}

	/// <summary>
	/// With a single page, the state index is always 0.
	/// </summary>
	protected override int GetStateIndex()
	{
		return 0;
	}
}
