/*
 * Groups the enemies, path nodes, checkpoints and sound listeners under one object into a puzzle
 * area, and tracks which area is current through a static reference. Awake gathers the children
 * into arrays. Entering the collider with a Player-tagged object makes this manager current and,
 * if the previous manager allows it, moves that manager's possessed husks over. Path nodes form a
 * circular doubly linked ring in array order, which OnPathnodeDestroyed and AddPathNode relink and
 * rename. PlaySound forwards a sound to the enabled listeners.
 */
using System.Collections.Generic;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Player;
using System.Linq;
using UnityEngine;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.PathFinding;
using Calsavia.ProjectLight.Checkpoints;
using System;

namespace Calsavia.ProjectLight.Puzzle
{
    [RequireComponent(typeof(Collider))]
    public class PuzzleManager : MonoBehaviour
    {
        private static readonly string NODE_PATH = "Prefabs/Pathnode";
        private static readonly string HUSK_PATH = "Prefabs/Husk";
        private static readonly string SHADOW_BEAST_PATH = "Prefabs/ShadowBeast";
        private static readonly string BAT_BEAST_PATH = "Prefabs/BatBeast";
        /// <summary>
        /// Filled by LOAD_PREFABS and keyed by resource path; ARE_PREFABS_LOADED records that it
        /// ran.
        /// </summary>
        private static Dictionary<string, GameObject> PREFABS;
        private static bool ARE_PREFABS_LOADED;

        /// <summary>
        /// Shared by all managers: set in Awake by one flagged m_IsCurrent and replaced whenever
        /// the player enters another manager's collider.
        /// </summary>
        private static PuzzleManager CURRENT_MANAGER;

        [SerializeField]
        private bool m_IsCurrent;

        /// <summary>
        /// Read on the manager being left: when set, its possessed husks move to the manager the
        /// player enters.
        /// </summary>
        [SerializeField]
        private bool m_ReleasePossessedHusks;

        [SerializeField]
        private Husk[] m_Husks;
        [SerializeField]
        private ShadowBeast[] m_ShadowBeasts;
        [SerializeField]
        private BatBeast[] m_BatBeasts;
        [SerializeField]
        private Pathnode[] m_Pathnodes;
        [SerializeField]
        private Checkpoint[] m_CheckPoints;

        private SoundListener[] m_SoundListeners;

        private static void LOAD_PREFABS()
        {
            // A fresh dictionary is made each call, so a repeated call replaces earlier entries
            // instead of hitting duplicate keys in Add.
            PREFABS = new Dictionary<string, GameObject>();
            LOAD_PREFAB<Pathnode>(NODE_PATH);
            LOAD_PREFAB<Husk>(HUSK_PATH);
            LOAD_PREFAB<ShadowBeast>(SHADOW_BEAST_PATH);
            LOAD_PREFAB<BatBeast>(BAT_BEAST_PATH);
            ARE_PREFABS_LOADED = true;
        }

        private static void LOAD_PREFAB<T>(string path) where T : MonoBehaviour
        {
            // Stores the GameObject of the loaded component; Dictionary.Add throws if the path is
            // already present.
            PREFABS.Add(path, Resources.Load<T>(path).gameObject);
        }

        public static PuzzleManager CURRENT
        {
            get
            {
                return CURRENT_MANAGER;
            }
        }

        public static void SET_MANAGER(PuzzleManager manager)
        {
            CURRENT_MANAGER = manager;
        }

        public Husk[] GetAllHusks()
        {
            return m_Husks;
        }

        public ShadowBeast[] GetAllShadowBeasts()
        {
            return m_ShadowBeasts;
        }

        public BatBeast[] GetAllBatBeasts()
        {
            return m_BatBeasts;
        }

        public Pathnode[] GetAllPathnodes()
        {
            return m_Pathnodes;
        }

        public Checkpoint GetCheckPointByID(int ID)
        {
            try
            {
                // FirstOrDefault gives null when no checkpoint has this ID, and throws
                // ArgumentNullException when the array itself is null.
                return m_CheckPoints.FirstOrDefault(x => x.GetID() == ID);

            }
            catch (ArgumentNullException e)
            {
                // A null array is refilled from the children and the lookup retried; an exception
                // from any other cause is rethrown.
                if (m_CheckPoints == null)
                {
                    m_CheckPoints = GetComponentsInChildren<Checkpoint>();
                    return GetCheckPointByID(ID);
                }
                else throw e;
            }
        }

        public void DisableCheckPointsBefore(int ID)
        {
            foreach (Checkpoint cp in m_CheckPoints)
            {
                // Only strictly lower IDs are disabled; the checkpoint with this ID keeps its
                // state.
                if (cp.GetID() < ID)
                {
                    cp.SetEnabled(false);
                }
            }
        }

        public Pathnode GetNodeClosestTo(Vector3 position)
        {
            if (m_Pathnodes == null || m_Pathnodes.Length == 0)
            {
                return null;
            }

            Pathnode n = m_Pathnodes.FirstOrDefault();
            float d = (n - position).sqrMagnitude;

            foreach (Pathnode node in m_Pathnodes)
            {
                // The comparison is strict, so on equal distances the earliest node in array order
                // is kept.
                float d1 = (position - node).sqrMagnitude;

                if (d1 < d)
                {
                    n = node;
                    d = d1;
                }
            }
            return n;
        }

        public void OnPathnodeDestroyed(Pathnode node)
        {
            int length = m_Pathnodes.Length;
            for (int i = 0; i < length; i++)
            {
                if (m_Pathnodes[i] == node)
                {
                    // A single node has no neighbours to join. For example, in a ring of 4,
                    // removing index 0 links index 3 forward to index 1.
                    if (length > 1)
                    {
                        Pathnode next = m_Pathnodes[(i + 1) % length];
                        Pathnode previous = m_Pathnodes[(i - 1 + length) % length];

                        previous.SetNext(next);
                        next.SetPrevious(previous);
                    }

                    // Rebuilds the array one shorter, skipping index i and renaming every
                    // remaining node to its new 1-based position. For example, removing the second
                    // of three renames the old third to "Pathnode 2". A node not in the array
                    // changes nothing.
                    Pathnode[] oldPathnodes = m_Pathnodes;
                    m_Pathnodes = new Pathnode[oldPathnodes.Length - 1];
                    for (int j = 0; j < i; j++)
                    {
                        m_Pathnodes[j] = oldPathnodes[j];
                        m_Pathnodes[j].name = "Pathnode " + (j + 1);
                    }
                    for (int j = i; j < m_Pathnodes.Length; j++)
                    {
                        m_Pathnodes[j] = oldPathnodes[j + 1];
                        m_Pathnodes[j].name = "Pathnode " + (j + 1);
                    }

                    break;
                }
            }
        }

        public void AddPathNode(Pathnode node)
        {
            print("added pathnode argablargh");
            // An empty or missing array is rebuilt from the children, which here are expected to
            // include the new node already; a lone node is linked to itself.
            if (m_Pathnodes == null || m_Pathnodes.Length == 0)
            {
                m_Pathnodes = GetComponentsInChildren<Pathnode>();
                if (m_Pathnodes.Length == 1)
                {
                    node.SetPrevious(node);
                    node.SetNext(node);
                }
            }
            else
            {
                Pathnode[] oldPathnodes = m_Pathnodes;
                m_Pathnodes = new Pathnode[oldPathnodes.Length + 1];
                for (int i = 0; i < oldPathnodes.Length; i++)
                {
                    m_Pathnodes[i] = oldPathnodes[i];
                }
                // Appended last, so in the ring it sits between the last old node and the first.
                m_Pathnodes[oldPathnodes.Length] = node;
            }
            // The array length equals the node's 1-based index when it was appended last.
            node.name = "Pathnode " + (m_Pathnodes.Length);


            // Splices the node between its array neighbours. For example, appending D to [A,B,C]
            // gives D previous C and next A, with C's next and A's previous now D.
            for (int i = 0; i < m_Pathnodes.Length; i++)
            {
                if (m_Pathnodes[i] == node)
                {
                    int length = m_Pathnodes.Length;
                    Pathnode previous = m_Pathnodes[(i - 1 + length) % length];
                    Pathnode next = m_Pathnodes[(i + 1) % length];

                    previous.SetNext(node);
                    node.SetPrevious(previous);
                    node.SetNext(next);
                    next.SetPrevious(node);
                    break;
                }
            }
        }

        private void AddBatBeast(BatBeast beast)
        {
            BatBeast[] beats = m_BatBeasts;
            if (beats == null)
            {
                m_BatBeasts = new BatBeast[] { beast };
            }
            else
            {
                // The new array has double the old length, or 1 when the old one was empty; the
                // old entries are copied, the new beast goes at the old length, and any later
                // slots stay null.
                m_BatBeasts = new BatBeast[(beats.Length == 0 ? 1 : beats.Length * 2)];

                for (int i = 0; i < beats.Length; i++)
                {
                    m_BatBeasts[i] = beats[i];
                }
                m_BatBeasts[beats.Length] = beast;
            }
        }

        private void AddShadowBeast(ShadowBeast beast)
        {
            ShadowBeast[] beats = m_ShadowBeasts;
            if (beats == null)
            {
                m_ShadowBeasts = new ShadowBeast[] { beast };
            }
            else
            {
                // Same growth as AddBatBeast: double the length, or 1 from empty, with the new
                // entry at the old length.
                m_ShadowBeasts = new ShadowBeast[(beats.Length == 0 ? 1 : beats.Length * 2)];

                for (int i = 0; i < beats.Length; i++)
                {
                    m_ShadowBeasts[i] = beats[i];
                }
                m_ShadowBeasts[beats.Length] = beast;
            }
        }

        private void AddHusk(Husk husk)
        {
            Husk[] husks = m_Husks;
            if (husks == null)
            {
                m_Husks = new Husk[] { husk };
            }
            else
            {
                // Same growth as AddBatBeast, applied to the husk array.
                m_Husks = new Husk[(husks.Length == 0 ? 1 : husks.Length * 2)];

                for(int i = 0; i < husks.Length; i++)
                {
                    m_Husks[i] = husks[i];
                }
                m_Husks[husks.Length] = husk;
            }
        }

        public void PlaySound(float intensity, GameObject source)
        {
            HelperFunctions.DrawCircleSegment(source.transform, intensity, 360, Color.red, 1);
            // Listeners that are MonoBehaviours are skipped while disabled; any other listener
            // always receives the sound. The array is filled only in Awake.
            foreach(SoundListener l in m_SoundListeners.Where(x => !(x is MonoBehaviour) || ((MonoBehaviour)x).enabled))
            {
                l.OnSoundPlayed(intensity, source);
            }
        }

        #region unity events

        private void Awake()
        {
            m_BatBeasts = GetComponentsInChildren<BatBeast>();
            m_ShadowBeasts = GetComponentsInChildren<ShadowBeast>();
            m_Husks = GetComponentsInChildren<Husk>();
            m_Pathnodes = GetComponentsInChildren<Pathnode>();
            m_SoundListeners = GetComponentsInChildren<SoundListener>();
            m_CheckPoints = GetComponentsInChildren<Checkpoint>();
            // If several managers are flagged current, the last one to run Awake wins.
            if (m_IsCurrent)
            {
                SET_MANAGER(this);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                // Husks only move when leaving a different, existing manager that has
                // m_ReleasePossessedHusks set.
                if (CURRENT && CURRENT != this && CURRENT.m_ReleasePossessedHusks)
                {
                    // ToArray fixes the selection before the husks are reparented and the two
                    // arrays are rewritten.
                    IEnumerable<Husk> possHusks = CURRENT.GetAllHusks().Where(x => x.IsPossessed).ToArray();
                    foreach(Husk h in possHusks)
                    {
                        h.transform.SetParent(transform);
                    }
                    // Each husk is reparented and moved between the arrays, so both managers'
                    // lists agree with the hierarchy.
                    m_Husks = m_Husks.Concat(possHusks).ToArray();
                    CURRENT.m_Husks = CURRENT.m_Husks.Except(possHusks).ToArray();
                }

                // The previous manager is cleared; a warning is logged when there was none.
                if (CURRENT_MANAGER)
                {
                    CURRENT_MANAGER.m_IsCurrent = false;
                }
                else
                {
                    Debug.LogWarning("No current puzzlemanager found when entering puzzlemanager: " + gameObject.name);
                }
                CURRENT_MANAGER = this;
                m_IsCurrent = true;
            }
        }

        #endregion
    }
}
