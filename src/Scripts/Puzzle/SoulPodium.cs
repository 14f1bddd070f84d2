/*
 * Holds one soul until the player takes it. Start compares the saved soul count with this podium's
 * soul ID. If the soul is still there, it spawns a soul that drifts around a point above the
 * podium; otherwise it shows the podium as spent and fires its activate events. Activate takes the
 * soul once, adds one to the saved soul count at once, dims the sphere and fires the tutorial,
 * activate and puzzle events.
 */
using UnityEngine;
using UnityEngine.Events;
using Calsavia.ProjectLight.Event;
using System.Collections;
using Calsavia.ProjectLight.Serializable;

namespace Calsavia.ProjectLight.Player
{
    /// <summary>
    /// Hover interactable. Turn on to gain a soul, which is required
    /// to progress deeper into the puzzle.
    /// </summary>
    public class SoulPodium : MonoBehaviour, Debuggable
    {
        [Header("Spawnable prefabs")]
        [SerializeField] private GameObject m_SoulPrefab;
        [SerializeField] private GameObject m_TakeSoulEffectPrefab;
        [SerializeField] private GameObject m_Sphere;

        [Header("Tutorial options")]
        [SerializeField] private bool m_IsTutorialPodium;
        [SerializeField] private GameObject m_TutorialObject;
        [SerializeField] private UnityEvent m_TutorialEvents;

        [Header("Activate events")]
        [SerializeField] private UnityEvent m_ActivateEvents;

        [Header("Soul data")]
        [SerializeField] private SoulData m_Data = new SoulData();

        [Header("Which soul should this podium give?"), Range(1, 3)]
        [SerializeField] private int m_SoulIDToGive = 1;

        /// <summary>
        /// Defaults to true, so the warning in Activate and the spawn-point gizmo are on unless the
        /// Debug property is set false.
        /// </summary>
        private bool m_Debug = true;

        private bool m_Active = true;

        private void Start()
        {
            GameSaveData saveData = SaveLoad.LOADGAME(Toolbox.Instance.m_CurrentSaveGame);
            // Souls are counted in order. A podium with ID 2 is still active while fewer than 2
            // souls are saved, and spent at 2 or more.
            m_Active = (saveData.m_SoulsObtained < m_SoulIDToGive);
            // Spawn soul particle unless it's already taken...
            if (m_Active)
            {
                m_Data.SoulInstance = Instantiate(m_SoulPrefab, transform.position + m_Data.Offset, Quaternion.identity);
                m_Data.SetController();
                // The soul is steered toward the podium's position plus m_Data.Offset, with the
                // offset turned by the podium's rotation.
                m_Data.Controller.SetTargetPos(transform, m_Data.Offset, true);
                StartCoroutine(RandomizeOffset(0.44f, 0.46f));
            }
            else
            {
                StartCoroutine(LerpFloatValue("_EmissionStr", 1f, 0.5f));
                m_Sphere.GetComponent<Renderer>().material.SetFloat("_RotationSpeed", 0f);
                // For a spent podium the activate events fire on load as well, not only when the
                // soul is taken.
                m_ActivateEvents.Invoke();
            }
            // The tutorial object is shown only on a tutorial podium whose soul is still present.
            m_TutorialObject.SetActive(m_IsTutorialPodium && m_Active);
        }

        private IEnumerator LerpFloatValue(string name, float time, float to)
        {
            float timer = 0f;
            Renderer rend = m_Sphere.GetComponent<Renderer>();
            // Starting from the material's current value means the fade continues from whatever
            // emission the sphere already has.
            float from = rend.material.GetFloat(name);
            while (timer < time)
            {
                timer += Time.deltaTime;
                rend.material.SetFloat(name, Mathf.Lerp(from, to, timer / time));

                yield return null;
            }
        }

        private IEnumerator RandomizeOffset(float minRadius, float maxRadius)
        {
            float time = Random.Range(1.75f, 3.5f);
            yield return new WaitForSeconds(time);

            // Each round checks Active after its wait, so the drift chain ends within one round of
            // the soul being taken.
            if (!Active)
            {
                yield break;
            }

            Vector3 unit = Random.insideUnitSphere * maxRadius;
            // A random point inside a sphere of radius maxRadius is passed with both radii to
            // CLAMPMAGNITUDE, and the result is added to the base offset.
            Vector3 offset = HelperFunctions.CLAMPMAGNITUDE(unit, minRadius, maxRadius);
            m_Data.Controller.SetTargetPos(transform, m_Data.Offset + offset, true);

            // Each round starts the next as a new coroutine, so the soul gets a new target every
            // 1.75–3.5 s.
            StartCoroutine(RandomizeOffset(minRadius, maxRadius));
        }

        /// <summary>
        /// Use this to quickly debug things like where the soul is supposed to spawn.
        /// </summary>
        public bool Debug
        {
            get { return m_Debug; }
            set { m_Debug = value; }
        }
        public bool Active { get { return m_Active; } }
        public GameObject SoulInstance { get { return m_Data.SoulInstance; } }
        private void OnDrawGizmos()
        {
            if (Debug)
            {
                UnityEngine.Gizmos.color = Color.cyan;
                UnityEngine.Gizmos.DrawSphere(transform.position + m_Data.Offset, 0.3f);
            }
        }
        /// <summary>
        /// Public function called by whatever script is controller player interaction.
        /// </summary>
        public void Activate()
        {
            if (m_Active)
            {
                ActivateInternal();
            }
            else if (Debug)
            {
                UnityEngine.Debug.LogWarning("An attempt to activate a soulpodium was made when the wasn't active!");
            }
        }
        /// <summary>
        /// Clears m_Active first, so later Activate calls are refused and the drift chain stops. It
        /// then spawns a 4-second accept effect at the sphere, loads the save, increments
        /// m_SoulsObtained and writes it back, and finally dims the sphere and fires the events.
        /// </summary>
        private void ActivateInternal()
        {
            // Take the soul...
            m_Active = false;

            // Effect for accept
            GameObject soulEffectAccept = Instantiate(m_TakeSoulEffectPrefab);
            soulEffectAccept.transform.position = m_Sphere.transform.position;
            Destroy(soulEffectAccept, 4.0f);

            GameSaveData saveData = SaveLoad.LOADGAME(Toolbox.Instance.m_CurrentSaveGame);
            saveData.m_SoulsObtained++;
            // Saving immediately means a reload sees this podium as spent through the check in
            // Start.
            SaveLoad.SAVEGAME(saveData, Toolbox.Instance.m_CurrentSaveGame);

            StartCoroutine(LerpFloatValue("_EmissionStr", 1f, 0.5f));
            m_Sphere.GetComponent<Renderer>().material.SetFloat("_RotationSpeed", 0f);

            if (m_IsTutorialPodium)
            {
                m_TutorialEvents.Invoke();
            }

            m_ActivateEvents.Invoke();
            Singleton<EventManager>.Instance.ActivatePuzzleEvent();
        }
    }
}
