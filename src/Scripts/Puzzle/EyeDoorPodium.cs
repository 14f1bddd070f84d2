/*
 * Drives the final podium. On start it lights one orb per soul in the save, and once three souls
 * are held it raises the podium when the player comes within 10 units. LightOrb lights further
 * orbs during play. Activate runs a one-shot ending: the sphere rises, the orbs' lasers converge
 * on it, the sphere fires at the door's eye, the eye closes, and the screen fades before the end
 * scene loads. All movement and emission changes are frame-driven coroutines that interpolate over
 * a fixed time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Calsavia.ProjectLight.UI;
using UnityEngine.Events;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Serializable;
using System.Collections;
using Calsavia.Audio;
using FMOD.Studio;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Player
{
    /// <summary>
    /// Functions akin to the soul podium.
    /// </summary>
    public class EyeDoorPodium : MonoBehaviour
    {
        [Header("Spawnable prefabs")]
        [SerializeField] private GameObject m_SoulLaserPrefab;
        [SerializeField] private GameObject m_SoulLaserHitPrefab;

        [Header("Interact events")]
        [SerializeField] private UnityEvent m_InteractEvents;

        [Header("Renderers")]
        [SerializeField] private Renderer[] m_Renderers;
        /// <summary>
        /// Set from the saved soul count or by LightOrb; Update does nothing until it is true.
        /// </summary>
        private bool m_ShouldMove = false;
        /// <summary>
        /// Latches so the rise coroutine is started only once.
        /// </summary>
        private bool m_PlayerEnteredRange = false;
        private GameObject m_Sphere;
        private Renderer m_SphereRenderer;
        [SerializeField] private string m_RendererEmissionName = "emission";
        [SerializeField, Range(0f, 10f)] private float m_ToEmission = 3.5f;

        [Header("Podium move variables")]
        [SerializeField] private Vector3 m_MoveToPosition = Vector3.up;

        /// <summary>
        /// Cleared on the first Activate, which makes the ending sequence one-shot.
        /// </summary>
        private bool m_Active = true;

        private void Awake()
        {
            // The sphere is found by name under the same parent, so that parent must have a child
            // called Sphere.
            m_Sphere = transform.parent.Find("Sphere").gameObject;
            m_SphereRenderer = m_Sphere.GetComponent<Renderer>();
        }
        private void Start()
        {
            //1. Reset emissions
            for (int i = 0; i < m_Renderers.Length; i++)
            {
                // Every orb starts dim at 0.5 and not rotating before the save decides which ones
                // to light.
                m_Renderers[i].material.SetFloat(m_RendererEmissionName, 0.5f);
                SetSphereSpeed(m_Renderers[i], 0f);
            }
            //2. Get save game data
            GameSaveData saveData = SaveLoad.LOADGAME(Toolbox.Instance.m_CurrentSaveGame);
            //3. Set emissions
            if(saveData.m_SoulsObtained > 0)
            {
                //If all years have a soul, we should also move
                for (int i = 0; i < saveData.m_SoulsObtained; i++)
                {
                    // Orbs are lit in order from index 0; for example, two saved souls light
                    // m_Renderers[0] and [1] at m_ToEmission.
                    m_Renderers[i].material.SetFloat(m_RendererEmissionName, m_ToEmission);
                    SetSphereSpeed(m_Renderers[i], 0.05f);
                }
                if(saveData.m_SoulsObtained >= 3)
                {
                    m_ShouldMove = true;
                }
            }
        }
        private void Update()
        {
            //wait until we actually should
            if (!m_ShouldMove)
                return;
            //start moving when we're close...
            if (!m_PlayerEnteredRange)
            {
                // Comparing the squared distance with 10*10 tests a 10-unit radius without taking
                // a square root.
                if ((transform.position - Toolbox.Instance.m_Player.transform.position).sqrMagnitude < 10f * 10f)
                {
                    m_PlayerEnteredRange = true;
                    // The whole parent moves by m_MoveToPosition over 1.5 s, carrying the sphere
                    // with it.
                    StartCoroutine(Move(transform.parent, transform.position + m_MoveToPosition, 1.5f));
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawSphere(transform.position + m_MoveToPosition, 0.3f);
        }

        /// <summary>
        /// When this is called, we will trigger an event.
        /// </summary>
        public void Activate()
        {
            if(m_Active)
            {
                m_InteractEvents.Invoke();
                m_Active = false;

                //Triggers camera moving
                EventManager.Instance.ActivateProgressEvent();
                //Triggers a sound
                EventManager.Instance.EyeDoorDeath(SphereTransform.position);

                // FindObjectOfType returns the first EyeDoorController found in the scene.
                FindObjectOfType<EyeDoorController>().PodiumActivate();
                // The sphere's emission ramps from 3.68 to 5 over 1 s while the ending sequence
                // spends its first 1 s waiting.
                StartCoroutine(LerpEmission(m_SphereRenderer, 3.68f, 5f));
                StartCoroutine(KillEyeSequence(1f));
            }
            else
            {
                Debug.LogWarning("An attempt to activate eye podium: " + name + " was made when it was not activatable!");
            }
        }
        public bool Active { get { return m_Active; } }
        public Transform SphereTransform { get { return m_Sphere.transform; } }
        public void LightOrb(int index)
        {
            // The index is zero-based, so lighting index 2, the third orb, enables the rise,
            // matching the three-soul check in Start.
            if(index >= 2)
            {
                m_ShouldMove = true;
            }
            StartCoroutine(LerpEmission(m_Renderers[index], 1f, m_ToEmission));
            SetSphereSpeed(m_Renderers[index], 0.05f);
        }
        private IEnumerator LerpEmission(Renderer rend, float from, float to)
        {
            float time = 1f;
            float timer = 0f;
            while(timer < time)
            {
                // The timer can pass 1 s on the last frame, but Mathf.Lerp clamps t to [0,1], so
                // the final value is exactly 'to'.
                timer += Time.deltaTime;
                rend.material.SetFloat(m_RendererEmissionName, Mathf.Lerp(from, to, timer / time));
                yield return null;
            }
        }
        private void SetSphereSpeed(Renderer rend, float amount)
        {
            rend.material.SetFloat("_RotationSpeed", amount);
        }
        private IEnumerator Move(Transform toMove, Vector3 toPosition, float time)
        {
            float timer = 0f;
            Vector3 from = toMove.position;
            while(timer < time)
            {
                // Vector3.Lerp clamps t, so an overshooting last frame still lands exactly on
                // toPosition.
                timer += Time.deltaTime;
                toMove.position = Vector3.Lerp(from, toPosition, timer / time);
                yield return null;
            }
        }
        private IEnumerator KillEyeSequence(float initialWait = 1f)
        {
            //This is called when all souls are placed
            yield return new WaitForSeconds(initialWait);
            //First, our sphere moves up
            float moveTime = 2f;
            // The sphere rises 2 units over 2 s; waiting moveTime lets it arrive before the lasers
            // aim at its position.
            StartCoroutine(Move(m_Sphere.transform, m_Sphere.transform.position + Vector3.up * 2f, moveTime));
            yield return new WaitForSeconds(moveTime);
            //Then, the three spots on the podium shoot lasers to the sphere
            float waitTime = m_Renderers.Length;
            // Orb i's laser is delayed by i seconds; with three orbs the lasers appear at 0, 1 and
            // 2 s, and the wait of Length (3) seconds covers them all.
            for (int i = 0; i < m_Renderers.Length; i++)
            {
                StartCoroutine(SpawnLaser(i, m_Renderers[i].transform.position, SphereTransform.position));
            }
            yield return new WaitForSeconds(waitTime);
            //The sphere then shoots a laser at the eye
            EyeDoorController door = FindObjectOfType<EyeDoorController>();
            float killWaitTime = 0.5f;
            // The sphere's laser appears after 0.5 s, and the sequence waits the same time so the
            // hit effect and eye closing follow it.
            StartCoroutine(SpawnLaser(killWaitTime, SphereTransform.position, door.EyeTransform.position));
            yield return new WaitForSeconds(killWaitTime);
            //Then, the eye closes
            GameObject hit = Instantiate(m_SoulLaserHitPrefab);
            hit.transform.position = door.EyeTransform.position;
            hit.transform.Rotate(-90f, 0f, 0f);
            door.CloseEye();
            yield return new WaitForSeconds(2f);
            //Finally, we fade to black and load the end screen.
            float fadeTime = 1f;
            // Menu input is disabled, then the fader runs for fadeTime between 0 and 1; once it
            // ends, music and sound stop with fade-out and the end scene loads.
            Toolbox.Instance.m_AllowMenuInput = false;
            FindObjectOfType<ImageFader>().Fade(fadeTime, 0f, 1f);
            yield return new WaitForSeconds(fadeTime);
            AudioManager.Instance.StopAllMusic(STOP_MODE.ALLOWFADEOUT);
            AudioManager.Instance.StopAllSound(STOP_MODE.ALLOWFADEOUT);
            SceneManager.LoadScene("PrototypeFinish");
        }
        private IEnumerator SpawnLaser(float waitTime, Vector3 spawnPos, Vector3 lookTowards)
        {
            yield return new WaitForSeconds(waitTime);
            GameObject go = Instantiate(m_SoulLaserPrefab);
            // The laser is placed at the midpoint of the two points. LookRotation points its Z
            // axis along the line, and the -90° X rotation then lays its local Y axis along that
            // line.
            Vector3 pos = (spawnPos + lookTowards) / 2f;
            Vector3 dir = (lookTowards - spawnPos);
            float length = dir.magnitude;
            go.transform.rotation = Quaternion.LookRotation(dir);
            go.transform.Rotate(-90f, 0f, 0f);
            go.transform.position = pos;

            // The laser and each of its direct children get a local Y scale of the span divided by
            // 10; for example, points 5 units apart give a Y scale of 0.5.
            float multi = 10f;
            Vector3 localScale = go.transform.localScale;
            localScale.y = length / multi;
            go.transform.localScale = localScale;
            foreach (Transform tf in go.transform)
            {
                Vector3 scale = tf.localScale;
                scale.y = length / multi;
                tf.localScale = scale;
            }
        }
    }
}
