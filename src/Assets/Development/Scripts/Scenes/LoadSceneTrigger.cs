/*
 * On player entry into this trigger, asks the GameStateController instance set in its Awake to
 * start additive loads of the listed scenes, then unloads of the listed scenes; scenes already
 * loaded, or not loaded for unloading, are skipped with a warning.
 */
using Calsavia.ProjectLight.Game;
using Calsavia.ProjectLight.Player;
using UnityEngine;

namespace Calsavia.ProjectLight.Scenes
{
    //Requires a collider to trigger a scene value
    [RequireComponent(typeof(Collider))]
    public class LoadSceneTrigger : MonoBehaviour
    {
        [Header("Scenes to load")]
        [SerializeField]
        private string[] m_ScenesToLoad;
        [Header("Scenes to unload")]
        [SerializeField]
        private string[] m_ScenesToUnload;

        private void OnTriggerEnter(Collider col)
        {
            // Any other collider entering the trigger is ignored.
            if (col.GetComponent<PlayerController>())
            {
                for (int i = 0; i < m_ScenesToLoad.Length; i++)
                {
                    // The returned operation is discarded, so nothing waits for the loads to
                    // finish.
                    GameStateController.INSTANCE.LoadSceneAsyncAdditive(m_ScenesToLoad[i]);
                }

                for (int i = 0; i < m_ScenesToUnload.Length; i++)
                {
                    GameStateController.INSTANCE.UnloadSceneAsync(m_ScenesToUnload[i]);
                }
            }
        }
    }
}
