/*
 * Chase state for the BatBeast: it keeps BaseChaseState's behaviour as it is and only gives access
 * to the parent as a BatBeast.
 */
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.Entities;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.EntityState {
    public class BatBeastChaseState : BaseChaseState {

        /// <summary>
        /// Hides the base Parent; the as-cast gives null when the parent is not a BatBeast.
        /// </summary>
        public new BatBeast Parent {
            get {
                return base.Parent as BatBeast;
            }
        }

        protected override void OnStateEntered(BaseEntityState previous) {
            base.OnStateEntered(previous);
        }
    }
}
