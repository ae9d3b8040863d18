/*
 * Base for fish Animator states: on enter it fetches the Fish component from the animator's
 * GameObject and logs the fish name with the state type, and subclasses reach that Fish through
 * GetModel.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public abstract class FSM_FishBase : FSM_Base
    {
        #region Properties

        protected override bool IsImplemented
        {
            get { return true; }
        }

        #endregion

        #region Fields

        private Fish model;

        #endregion
        #region FSM Methods

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            // The Animator's GameObject must carry a Fish, since the log line below dereferences
            // it.
            this.model = animator.GetComponent<Fish>();
            CustomLog.Log(string.Format("{0} entering in state {1}", model.gameObject.name, GetType().Name));
        }

        #endregion

        #region Protected methods

        protected Fish GetModel()
        {
            return this.model;
        }
        #endregion
    }
}
