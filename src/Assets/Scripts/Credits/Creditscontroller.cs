/*
 * Returns to the main menu scene once the pause action reads as down, or when LoadMainMenu is
 * called from a UI event.
 */
using Calsavia.ProjectLight.Input;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Calsavia.ProjectLight.Credits
{
    public class Creditscontroller : MonoBehaviour
    {
        private BaseCompoundInputclass m_Input;

        /// <summary>
        /// Scene name passed to SceneManager.LoadScene, so it must be in the build's scene list.
        /// </summary>
        [SerializeField]
        private string m_MainMenuLevel = "MainMenu";

        private void Awake()
        {
            m_Input = new BaseCompoundInputclass();
        }

        private void Update()
        {
            if (m_Input.IsButtonDown(Action.PAUSE))
                LoadMainMenu();
        }

        public void LoadMainMenu()
        {
            SceneManager.LoadScene(m_MainMenuLevel);
        }
    }
}
