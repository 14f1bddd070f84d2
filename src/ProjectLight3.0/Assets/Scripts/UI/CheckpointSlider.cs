// A slider over the reached checkpoints; pressing it loads the chosen one.
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Game;

namespace Calsavia.ProjectLight.UI
{
    public class CheckpointSlider : Slider
    {
        public override void Awake()
        {
            base.Awake();
            // With minimum and maximum both 0, only checkpoint 0 can be chosen until SetClampValue
            // raises the maximum; a step of 1 keeps the value a whole index.
            m_MinValue = 0f;
            m_MaxValue = 0f;
            m_Step = 1f;
        }

        public void SetClampValue(int highest)
        {
            m_MaxValue = highest;
            // Re-clamps the current value to the new range: a value of 5 with highest 3 becomes 3.
            SetHorizontalValue(m_Value);
        }

        public override void OnPressed()
        {
            Singleton<EventManager>.Instance.OnUIElementPressed();
            Singleton<Toolbox>.Instance.m_LoadedMenuCheckpoint = true;
            GameStateController.INSTANCE.LoadCheckpoint((int)m_Value);
        }
    }
}
