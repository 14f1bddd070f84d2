/*
 * For a load-game button, the state simply enables or disables it. For a new-game button, the
 * state is ignored, and if slot m_ID already has a save, the override sprites become its base and
 * hover images.
 */
using Calsavia.ProjectLight.Serializable;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
	public class SaveLoadButton : Button
	{
		[Header("New game or load game button type")]
		public GameButtonType m_Type;

		[Header("Override new game sprites")]
		[SerializeField] public Sprite m_ImageOverride;
		[SerializeField] public Sprite m_ImageHoverOverride;

		public void SetActive(bool state)
		{
			switch(m_Type)
			{
				case GameButtonType.LOADGAME:
					SetEnabled(state);
					break;
				case GameButtonType.NEWGAME:
				{
					if(SaveLoad.SAVEEXISTS(m_ID))
					{
						m_CurrentImage.sprite = m_ImageOverride;

						m_BaseSprite = m_ImageOverride;
						m_SelectedImage = m_ImageHoverOverride;
					}
					break;
				}
			}
		}
	}
}
