/*
 * Base for states owned by an AggressiveEntity. It holds the alertness level that subclasses
 * compare against, forwards target detector access to the parent entity, and makes each subclass
 * decide whether it may be entered or left.
 */
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    [RequireComponent(typeof(BaseTargetDetector))]
    public abstract class AggressiveEntityState : BaseEntityState
    {
        [Header("at what alertness level should this state be entered")]
        [SerializeField]
        private float m_AlertnessTreshold = 0.5f;

        public float AlertnessTreshold { get { return m_AlertnessTreshold; } }

        protected BaseTargetDetector PrimaryTargetDetector { get { return Parent.PrimaryTargetDetector; } }
        /// <summary>
        /// The as cast yields null when the owning entity is not an AggressiveEntity, and the
        /// forwarding members here then throw NullReferenceException.
        /// </summary>
        public new AggressiveEntity Parent { get { return base.Parent as AggressiveEntity; } }
        public int TargetDetectorCount { get { return Parent.TargetDectorCount; } }

        public BaseTargetDetector GetTargetDetector(int index)
        {
            return Parent.GetTargetDetector(index);
        }

        public abstract bool CanEnterState(BaseEntityState previousState);
        public abstract bool CanExitState(BaseEntityState potentialNextState);

        /// <summary>
        /// Empty; subclasses such as BaseLookState still call it.
        /// </summary>
        protected override void OnAwake()
        {
        }
    }
}
