/*
 * Fades a UI Image overlay by setting its canvas renderer alpha and cross-fading to a target alpha
 * over real time. The menu scripts use it to fade to black before loading a scene and to fade in
 * from black on start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Calsavia.ProjectLight.UI
{
	[RequireComponent(typeof(Image))]
	public class ImageFader : MonoBehaviour
	{
		private Image m_Image;

		private void Awake()
		{
			m_Image = GetComponent<Image>();
		}

		public void Fade(float time, float startalpha, float targetalpha)
		{
            m_Image.enabled = true;

            m_Image.canvasRenderer.SetAlpha(startalpha);
		    // The true argument makes the fade ignore Time.timeScale; the image stays enabled
		    // after the fade.
		    m_Image.CrossFadeAlpha(targetalpha, time, true);
		}

		private IEnumerator StartFade(float time, float startalpha, float targetalpha)
		{
            m_Image.enabled = true;

            m_Image.canvasRenderer.SetAlpha(startalpha);
			m_Image.CrossFadeAlpha(targetalpha, time, true);

			yield return new WaitForSecondsRealtime(time);

			m_Image.enabled = false;
		}

		public void SetAlpha(float alpha)
		{
            m_Image.enabled = true;
            m_Image.canvasRenderer.SetAlpha(alpha);
		}

		public void SetEnabled(bool state)
		{
            m_Image.enabled = state;
        }
    }
}
