/*
 * Manages a fixed set of soul slots that follow the player, can be lent to other transforms and
 * can be returned. A SoulData slot counts as obtained once it has an instance, and as idle while
 * it is not lent out. ObtainSoul spawns or adopts an instance, points its SoulController at the
 * player with the slot's offset and starts RandomizeOffset, a self-repeating coroutine that
 * jitters the target. OccupySoul and OccupyAvailableSoul retarget an idle soul elsewhere, and
 * FreeSoul sends it back and restarts the jitter. GetPodium separately casts three rays ahead of
 * the player to find a podium to interact with.
 */
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Serializable;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calsavia.ProjectLight.Player
{
    /// <summary>
    /// Per-slot inspector settings plus runtime state; a slot is obtained exactly when SoulInstance
    /// is not null.
    /// </summary>
    [System.Serializable]
    public class SoulData
    {
        public Vector3 Offset
        {
            get
            {
                return m_Offset;
            }
        }

        public Vector3 HuskOffset
        {
            get
            {
                return m_HuskOffset;
            }
        }

        public GameObject SoulInstance
        {
            get
            {
                return m_SoulInstance;
            }

            set
            {
                m_SoulInstance = value;
            }
        }

        public bool IsObtained
        {
            get
            {
                return m_SoulInstance != null;
            }
        }

        public bool IsIdle
        {
            get
            {
                return m_IsIdle;
            }

            set
            {
                m_IsIdle = value;
            }
        }

        /// <summary>
        /// Incremented by each RandomizeOffset run so an older loop can see that a newer one has
        /// started and stop.
        /// </summary>
        public int OffsetChain { get; set; }

        public SoulController Controller
        {
            get
            {
                return m_Controller;
            }
        }

        [SerializeField]
        private Vector3 m_Offset;

        /// <summary>
        /// Target offset used when the soul is lent out through OccupyAvailableSoul.
        /// </summary>
        [SerializeField]
        private Vector3 m_HuskOffset = new Vector3(0f, 1f, 0f);

        private GameObject m_SoulInstance;
        /// <summary>
        /// Starts true, so unobtained slots also read as idle; the counts below therefore check
        /// IsObtained as well.
        /// </summary>
        private bool m_IsIdle = true;

        private SoulController m_Controller;

        /// <summary>
        /// Must run after SoulInstance is set, since Controller is cached from it here.
        /// </summary>
        public void SetController()
        {
            m_Controller = m_SoulInstance.GetComponent<SoulController>();
        }
    }

    public class PlayerSoulsController : MonoBehaviour, Debuggable
    {
        [Header("Soul prefab and information")]
        [SerializeField]
        private GameObject m_SoulPrefab;

        /// <summary>
        /// Slot order matters: ObtainSoul fills the lowest unobtained index and OccupyAvailableSoul
        /// lends the lowest idle one.
        /// </summary>
        [SerializeField]
        private SoulData[] m_SoulDatas;

        [Header("Override variables")]
        [SerializeField]
        private bool m_OverrideSoulSpawn = false;

        [Header("Interaction variables")]
        [SerializeField]
        private LayerMask m_InteractionMask = -1;

        [SerializeField]
        [Range(0f, 100f)]
        private float m_InteractionDistance = 3f;

        [SerializeField]
        [Range(0, 3)]
        private int m_OverrideSoulAmount = 3;

        [Header("Display debug information?")]
        [SerializeField]
        private bool m_Debug;

        private Collider m_Collider;

        private void Start()
        {
            // Set in Start, so GetPodium needs this object's Start to have run.
            m_Collider = GetComponent<Collider>();
        }

        public MonoBehaviour GetPodium()
        {
            EyeDoorPodium eyeDoorPodium = null;
            SoulPodium soulPodium = null;

            // Rays go straight ahead, then rotated -20 degrees about the vertical axis, then +40
            // degrees from there, which ends 20 degrees to the other side of the original facing.
            // The first ray that hits a collider carrying either podium ends the search.
            Vector3 forward = transform.forward;
            float offset = 20f;
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0: // Straight forward
                        break;
                    case 1: // 20f to the left
                        forward = Quaternion.Euler(0f, -offset, 0f) * forward;
                        break;
                    case 2: // 40f to the right
                        forward = Quaternion.Euler(0f, offset * 2f, 0f) * forward;
                        break;
                }

                RaycastHit info;
                // The maxDistance argument limits the ray to m_InteractionDistance, and trigger
                // colliders are ignored.
                if (Physics.Raycast(m_Collider.bounds.center, forward * m_InteractionDistance,
                out info, m_InteractionDistance, m_InteractionMask, QueryTriggerInteraction.Ignore))
                {
                    eyeDoorPodium = info.collider.GetComponent<EyeDoorPodium>();
                    soulPodium = info.collider.GetComponent<SoulPodium>();
                    if (eyeDoorPodium || soulPodium) // found one!
                    {
                        break;
                    }
                }
            }

            if (!eyeDoorPodium && !soulPodium)
                return null;

            // When one collider carries both components, the EyeDoorPodium is returned.
            if (eyeDoorPodium)
                return eyeDoorPodium;
            return soulPodium;
        }

        public int ObtainedSouls
        {
            get
            {
                return m_SoulDatas.Count(x => x.IsObtained);
            }
        }

        public int MaxSoulCount
        {
            get
            {
                return m_SoulDatas.Length;
            }
        }

        public int IdleSoulCount
        {
            get
            {
                // Both tests are needed because never-obtained slots keep IsIdle true.
                return m_SoulDatas.Count(x => x.IsIdle && x.IsObtained);
            }
        }

        public bool HasSouls
        {
            get
            {
                return IdleSoulCount > 0;
            }
        }

        public void SpawnInitialSouls()
        {
            GameSaveData data = SaveLoad.LOADGAME(Singleton<Toolbox>.Instance.m_CurrentSaveGame);
            // Souls fill slots 0 to spawnAmount minus one; an amount above m_SoulDatas.Length
            // would index past the array.
            int spawnAmount = m_OverrideSoulSpawn ? m_OverrideSoulAmount : data.m_SoulsObtained;
            for (int i = 0; i < spawnAmount; i++)
            {
                ObtainSoul(i, true);
            }
        }

        /// <summary>
        /// This property hides UnityEngine.Debug inside the class, which is why the logging below
        /// spells out UnityEngine.Debug.
        /// </summary>
        public bool Debug
        {
            get
            {
                return m_Debug;
            }

            set
            {
                m_Debug = value;
            }
        }

        private void OnDrawGizmos()
        {
            if (Debug)
            {
                Gizmos.color = Color.red;
                foreach (SoulData data in m_SoulDatas)
                {
                    Gizmos.DrawSphere(transform.position + data.Offset, 0.1f);
                }
            }
        }

        /// <summary>
        /// Fills the lowest-index unobtained slot; throws InvalidOperationException when every slot
        /// already has an instance.
        /// </summary>
        public void ObtainSoul(bool instantiate, GameObject newInstance = null)
        {
            for (int i = 0; i < m_SoulDatas.Length; i++)
            {
                if (!m_SoulDatas[i].IsObtained)
                {
                    ObtainSoul(i, instantiate, newInstance);
                    return;
                }
            }
            throw new InvalidOperationException("cannot obtain a soul when all souls are obtained");
        }

        public void ObtainSoul(int index, bool instantiate, GameObject newInstance = null)
        {
            // With no base scene object the soul goes to the scene root; worldPositionStays keeps
            // its spawn position either way.
            Transform soulParent = Singleton<Toolbox>.Instance.m_BaseSceneObject ?
                Singleton<Toolbox>.Instance.m_BaseSceneObject.transform : null;
            // When instantiate is false, newInstance must carry a SoulController, since
            // SetController and the target call below read it.
            if (instantiate)
                m_SoulDatas[index].SoulInstance = Instantiate(m_SoulPrefab, transform.position + m_SoulDatas[index].Offset, Quaternion.identity);
            else
                m_SoulDatas[index].SoulInstance = newInstance;
            m_SoulDatas[index].SoulInstance.transform.SetParent(soulParent, true);
            m_SoulDatas[index].SetController();
            m_SoulDatas[index].Controller.SetTargetPos(transform, m_SoulDatas[index].Offset, true);
            // Jitter radius 0.2, with a new target every 1 to 2 seconds.
            StartCoroutine(RandomizeOffset(index, 0.2f, 1f, 2f));
        }

        /// <summary>
        /// Each run bumps OffsetChain and remembers the value; after waiting it reschedules itself
        /// only if no newer run changed the counter. Example: a loop holding 3 sleeps, FreeSoul
        /// starts a run that makes it 4, and the old loop wakes, sees 3 differs from 4 and ends,
        /// leaving one loop per slot. A slot that is not idle ends the loop at the top without
        /// touching the counter.
        /// </summary>
        private IEnumerator RandomizeOffset(int soulindex, float offsetRadius, float minTime = 1f, float maxTime = 3f)
        {
            SoulData data = m_SoulDatas[soulindex];
            if (!data.IsIdle)
                yield break;
            int chain = ++data.OffsetChain;
            // insideUnitSphere times offsetRadius picks a point up to offsetRadius away from the
            // base offset.
            data.Controller.SetTargetPos(transform, data.Offset + UnityEngine.Random.insideUnitSphere * offsetRadius, true);
            float time = UnityEngine.Random.Range(minTime, maxTime);
            yield return new WaitForSeconds(time);
            if (chain == data.OffsetChain)
                StartCoroutine(RandomizeOffset(soulindex, offsetRadius, minTime, maxTime));
        }

        public void OccupySoul(int index, Transform newTrans, Vector3 newOffset)
        {
            // Does nothing for unobtained or already lent souls; a running jitter loop stops on
            // its next wake because the slot is no longer idle.
            if (!m_SoulDatas[index].IsObtained || !m_SoulDatas[index].IsIdle) return;
            m_SoulDatas[index].IsIdle = false;
            m_SoulDatas[index].Controller.SetTargetPos(newTrans, newOffset, true);
        }

        public int OccupyAvailableSoul(Transform newTrans)
        {
            for (int i = 0; i < m_SoulDatas.Length; i++)
            {
                if (m_SoulDatas[i].IsIdle && m_SoulDatas[i].IsObtained)
                {
                    OccupySoul(i, newTrans, m_SoulDatas[i].HuskOffset);
                    return i;
                }
            }
            UnityEngine.Debug.LogWarning("No available soul found!");
            // -1 tells the caller no soul was lent, so it must not be passed on to FreeSoul.
            return -1;
        }

        public void FreeSoul(int index)
        {
            // Freeing an idle or unobtained slot throws, unlike OccupySoul, which just returns.
            if (!m_SoulDatas[index].IsObtained || m_SoulDatas[index].IsIdle)
                throw new InvalidOperationException("cannot free soul with index " + index + " as it isn't obtained or isn't busy");
            m_SoulDatas[index].IsIdle = true;

            m_SoulDatas[index].Controller.SetTargetPos(transform, m_SoulDatas[index].Offset, true);

            StartCoroutine(RandomizeOffset(index, 0.2f, 1f, 2f));
        }

        public void FreeAllSouls()
        {
            for (int i = 0; i < m_SoulDatas.Length; i++)
            {
                // This check matches FreeSoul's precondition, so the loop never triggers its
                // exception.
                if (m_SoulDatas[i].IsObtained && !m_SoulDatas[i].IsIdle)
                    FreeSoul(i);
            }
        }
    }
}
