/*
 * Runs a possessable enemy on a NavMesh. When possessed it switches to the SPECIAL state and takes
 * FOLLOW or STAY orders, which go to a PossessedHuskState component and a child
 * HuskAnimatorController; it can also be warped to the player's position. Release returns it to
 * the entity's default state. Components are looked up once in OnAwake, so they must already exist
 * on the object or its children. A joint found by name in the hierarchy gives the soul link
 * position.
 */
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.Utilities.AnimatorControl;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using Calsavia.ProjectLight.Player;
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Calsavia.ProjectLight.Enemy.Entities
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class Husk : Entity
    {
        public enum HuskOrder
        {
            FOLLOW,
            STAY
        }

        #region private service fields
        /// <summary>
        /// Hides the base Player member and returns its PlayerController; GetComponent runs on
        /// every read.
        /// </summary>
        private PlayerController Player
        {
            get
            {
                return base.Player.GetComponent<PlayerController>();
            }
        }
        #endregion

        #region private fields
        private bool m_Possessed = false;
        private PossessedHuskState m_PossessedState;
        private HuskRoamState m_RoamState;
        private HuskAnimatorController m_Anim;
        private VisualTargetDetector m_TargetDetector;

        /// <summary>
        /// Stays -1 until a caller assigns it through PossessedID.
        /// </summary>
        private int m_PossessedID = -1;

        private Transform m_SoulLinkAttach;
        #endregion
        #region public service fields
        public HuskOrder CurrentOrder { get { return m_PossessedState.CurrentOrder; } }
        public bool IsPossessed { get { return m_Possessed; } }
        public VisualTargetDetector TargetDetector { get { return m_TargetDetector; } }
        #endregion

        protected override void OnAwake()
        {
            m_PossessedState = GetComponent<PossessedHuskState>();
            m_RoamState = GetComponent<HuskRoamState>();
            m_TargetDetector = GetComponent<VisualTargetDetector>();
            m_Anim = GetComponentInChildren<HuskAnimatorController>();

            // Searched once at wake; if no descendant has this exact name the field stays null and
            // SoulLinkPosition cannot be read.
            m_SoulLinkAttach = FindTransform(transform, "Spine_03_joint");
        }

        /// <summary>
        /// Depth-first, pre-order search: a node is tested before its children and children go in
        /// index order, so the first match in that order wins; returns null when nothing in the
        /// subtree matches.
        /// </summary>
        private Transform FindTransform(Transform current, string name)
        {
            if(current.name == name)
            {
                return current;
            }
            for(int i = 0;i < current.childCount;++i)
            {
                var result = FindTransform(current.GetChild(i), name);
                if(result)
                {
                    return result;
                }
            }
            return null;
        }

        protected override void OnStart()
        {
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
        }

        /// <summary>
        /// Possess and Release must alternate: each throws InvalidOperationException when the flag
        /// already has the requested value, and the flag is set before the state change.
        /// </summary>
        public virtual void Possess()
        {
            if (m_Possessed)
            {
                throw new InvalidOperationException("Cannot possess a Husk that is already possessed!");
            }
            m_Possessed = true;
            EnterState(StateType.SPECIAL);

            if (DisplayDebug)
            {
                Debug.Log("Possessed husk omg!");
            }
        }

        public void Release()
        {
            if (!m_Possessed)
            {
                throw new InvalidOperationException("Cannot release a Husk that isn't possessed!");
            }
            m_Possessed = false;
            EnterState(DefaultState);

            if (DisplayDebug)
            {
                Debug.Log("Released husk omg!");
            }
        }

        /// <summary>
        /// Only valid while possessed; the order is stored in the possessed state first, then the
        /// animator reacts to it.
        /// </summary>
        public virtual void Order(HuskOrder order)
        {
            if (!m_Possessed)
            {
                throw new InvalidOperationException("Cannot order a Husk if it isn't possessed!");
            }
            m_PossessedState.SetCurrentOrder(order);
            m_Anim.OnHuskCommanded(order);
        }

        public virtual void Swap()
        {
            // Warp moves the agent straight to the point without computing a path.
            NavAgent.Warp(Player.transform.position);
        }

        public int PossessedID
        {
            get
            {
                return m_PossessedID;
            }
            set
            {
                m_PossessedID = value;
            }
        }

        public Vector3 SoulLinkPosition { get { return m_SoulLinkAttach.position; } }
    }
}
