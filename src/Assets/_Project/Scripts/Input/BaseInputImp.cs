/*
 * Defines the abstract device layer. Each BaseInputImp is a MonoBehaviour with one button index
 * space and one axis index space; physical indices come first and virtual ones follow, and the
 * public getters route an index to the matching abstract physical or virtual method. Virtual axes
 * pair two button indices into a value from -1 to 1. Instances register in a static list that
 * MaxInstanceCount caps per InputType, and they sit under one persistent parent object. Awake
 * creates the axis list and the events, and LateUpdate raises events for every non-zero change so
 * listeners see the frame's final state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.Input.Internal
{

    /// <summary>
    /// Pairs two indices from the owning implementation's full button index space, physical or
    /// virtual. Holding the negative one drives the axis toward -1 and the positive one toward +1.
    /// </summary>
    public struct VirtualAxis
    {
        private int m_NegativeButtonIndex;
        private int m_PositiveButtonIndex;

        public VirtualAxis(int negativeAxisIndex, int positiveAxisIndex)
        {
            m_NegativeButtonIndex = negativeAxisIndex;
            m_PositiveButtonIndex = positiveAxisIndex;
        }

        public int NegativeButtonIndex
        {
            get
            {
                return m_NegativeButtonIndex;
            }
        }

        public int PositiveButtonIndex
        {
            get
            {
                return m_PositiveButtonIndex;
            }
        }
    }

    /// <summary>
    /// Listener arguments are the source implementation, PHYSICAL or VIRTUAL, the index within that
    /// type's range, and the change.
    /// </summary>
    public sealed class ButtonInputEvent : UnityEvent<BaseInputImp, Type, int, ButtonStateChange>
    {
    }

    /// <summary>
    /// Takes the same arguments as ButtonInputEvent, but carries a non-zero float change instead of
    /// a button change.
    /// </summary>
    public sealed class AxisInputEvent : UnityEvent<BaseInputImp, Type, int, float>
    {
    }

    /// <summary>
    /// A base class, that represent input from some device.
    /// </summary>
    public abstract class BaseInputImp : MonoBehaviour
    {
        public abstract int MaxInstanceCount { get; }

        public abstract int PhysicalButtonCount { get; }

        public abstract int PhysicalAxisCount { get; }

        public abstract int VirtualButtonCount { get; }

        /// <summary>
        /// This property shares its name with the Calsavia.Input.Internal.Type enum, which is why
        /// the enum is written fully qualified throughout the class.
        /// </summary>
        public abstract InputType Type { get; }

        public bool Debug { get; set; }

        /// <summary>
        /// Counts from the runtime list instead of a fixed number, so adding or removing virtual
        /// axes changes MaxAxisCount.
        /// </summary>
        public int VirtualAxisCount
        {
            get
            {
                return m_VirtualAxes.Count;
            }
        }

        public int MaxButtonCount
        {
            get
            {
                return PhysicalButtonCount + VirtualButtonCount;
            }
        }

        public int MaxAxisCount
        {
            get
            {
                return PhysicalAxisCount + VirtualAxisCount;
            }
        }

        private static GameObject PARENT_OBJECT;
        /// <summary>
        /// Shared by all implementation types. The constructor adds each new instance, and lookups
        /// such as the keyboard GET_INSTANCE search this list.
        /// </summary>
        protected static List<BaseInputImp> INPUT_INSTANCES = new List<BaseInputImp>();

        protected static GameObject GET_PARENT()
        {
            // Unity's == null is also true once the object has been destroyed, so the parent is
            // recreated in that case. DontDestroyOnLoad keeps the parent and its child controllers
            // across scene loads.
            if (PARENT_OBJECT == null)
            {
                PARENT_OBJECT = new GameObject("Controller parent");
                DontDestroyOnLoad(PARENT_OBJECT);
            }
            return PARENT_OBJECT;
        }

        private static void ADD_INPUT_INSTANCE(BaseInputImp instance)
        {
            // Counts the existing instances of the same InputType and rejects the new one once
            // MaxInstanceCount is reached; with a limit of 1, a second keyboard implementation is
            // refused.
            if (INPUT_INSTANCES.Count(x => x.Type == instance.Type) >= instance.MaxInstanceCount)
            {
                throw new InvalidOperationException("cannot add inputinstance of type " + instance.Type + " to instance list");
            }
            else
            {
                INPUT_INSTANCES.Add(instance);
            }
        }

        /// <summary>
        /// Runs when Unity creates the component, for example through AddComponent, so registration
        /// happens before Awake. Type and MaxInstanceCount are read from the derived class's
        /// overrides.
        /// </summary>
        protected BaseInputImp()
        {
            try
            {
                ADD_INPUT_INSTANCE(this);
            }
            catch (InvalidOperationException e)
            {
                // Wraps the limit failure, so the creating call sees a TypeInitializationException
                // with the original exception as its inner exception.
                throw new TypeInitializationException("cannot instantiate inputimp of type " + Type, e);
            }
        }

        /// <summary>
        /// Created in Awake, like both events below, so the axis and listener methods need Awake to
        /// have run first.
        /// </summary>
        private List<VirtualAxis> m_VirtualAxes;

        private ButtonInputEvent m_OnButtonInputEvent;

        private AxisInputEvent m_OnAxisInputEvent;

        /// <summary>
        /// The index is relative to the virtual axes: the overall axis index minus
        /// PhysicalAxisCount. An index out of range makes the list indexer throw.
        /// </summary>
        public VirtualAxis GetVirtualAxis(int index)
        {
            return m_VirtualAxes[index];
        }

        public void AddVirtualAxis(VirtualAxis axis)
        {
            m_VirtualAxes.Add(axis);
        }

        public void RemoveVirtualAxis(VirtualAxis axis)
        {
            // Removes the first axis equal by value, meaning both button indices match, because a
            // struct without an Equals override is compared field by field.
            m_VirtualAxes.Remove(axis);
        }

        public void ClearVirtualAxes()
        {
            m_VirtualAxes.Clear();
        }

        public void AddOnButtonInputListener(UnityAction<BaseInputImp, Type, int, ButtonStateChange> ua)
        {
            m_OnButtonInputEvent.AddListener(ua);
        }

        public void RemoveOnButtonInputListener(UnityAction<BaseInputImp, Type, int, ButtonStateChange> ua)
        {
            m_OnButtonInputEvent.RemoveListener(ua);
        }

        public void AddOnAxisInputListener(UnityAction<BaseInputImp, Type, int, float> ua)
        {
            m_OnAxisInputEvent.AddListener(ua);
        }

        public void RemoveOnAxisInputListener(UnityAction<BaseInputImp, Type, int, float> ua)
        {
            m_OnAxisInputEvent.RemoveListener(ua);
        }

        private Type GetButtonType(int buttonIndex)
        {
            // Physical buttons fill [0, PhysicalButtonCount) and virtual ones follow up to
            // MaxButtonCount. For the keyboard implementation, with 18 physical and 0 virtual
            // buttons, index 17 is PHYSICAL and index 18 is NONE.
            if (0 <= buttonIndex && buttonIndex < PhysicalButtonCount)
            {
                return Calsavia.Input.Internal.Type.PHYSICAL;
            }
            else if (PhysicalButtonCount <= buttonIndex && buttonIndex < MaxButtonCount)
            {
                return Calsavia.Input.Internal.Type.VIRTUAL;
            }
            return Calsavia.Input.Internal.Type.NONE;
        }

        private Type GetAxisType(int axisIndex)
        {
            // Axes use the same split: with 3 physical axes and two virtual ones, index 3 maps to
            // virtual axis 0 and index 5 is NONE.
            if (0 <= axisIndex && axisIndex < PhysicalAxisCount)
            {
                return Calsavia.Input.Internal.Type.PHYSICAL;
            }
            else if (PhysicalAxisCount <= axisIndex && axisIndex < MaxAxisCount)
            {
                return Calsavia.Input.Internal.Type.VIRTUAL;
            }
            return Calsavia.Input.Internal.Type.NONE;
        }

        public bool GetIsButtonDown(int buttonIndex)
        {
            // The NONE case throws, so callers must stay below MaxButtonCount. The virtual branch
            // subtracts PhysicalButtonCount to hand the implementation a zero-based virtual index.
            switch (GetButtonType(buttonIndex))
            {
                case Calsavia.Input.Internal.Type.PHYSICAL:
                    return GetIsPhysicalButtonDown(buttonIndex);
                case Calsavia.Input.Internal.Type.VIRTUAL:
                    return GetIsVirtualButtonDown(buttonIndex - PhysicalButtonCount);
                default:
                    throw new ArgumentOutOfRangeException("input implementation of type " + Type + " does not support button with index " + buttonIndex);
            }
        }

        protected abstract bool GetIsPhysicalButtonDown(int buttonIndex);

        public float GetAxisCurrentState(int axisIndex)
        {
            switch (GetAxisType(axisIndex))
            {
                case Calsavia.Input.Internal.Type.PHYSICAL:
                    return GetPhysicalAxisCurrentState(axisIndex);
                case Calsavia.Input.Internal.Type.VIRTUAL:
                    return GetVirtualAxisCurrentState(axisIndex - PhysicalAxisCount);
                default:
                    throw new ArgumentOutOfRangeException("input implementation of type " + Type + " does not support axis with index " + axisIndex + "(supports " + MaxAxisCount + " axes)");
            }
        }

        protected float GetVirtualAxisCurrentState(int axisIndex)
        {
            float retval = 0f;
            // Both sides are full button indices checked through GetIsButtonDown, so one pair may
            // mix physical and virtual buttons. Holding only the negative button gives -1, only
            // the positive gives +1, and both give 0.
            if (GetIsButtonDown(m_VirtualAxes[axisIndex].NegativeButtonIndex))
            {
                retval -= 1;
            }
            if (GetIsButtonDown(m_VirtualAxes[axisIndex].PositiveButtonIndex))
            {
                retval += 1;
            }

            return retval;
        }

        protected abstract float GetPhysicalAxisCurrentState(int axisIndex);

        public ButtonStateChange GetButtonDelta(int buttonIndex)
        {
            var type = GetButtonType(buttonIndex);
            // Printing happens here, so with Debug on it also fires for each of the up to four
            // lookups GetVirtualAxisDelta makes.
            if (Debug)
            {
                print("button index: " + buttonIndex + ", type: " + type);
            }
            switch (type)
            {
                case Calsavia.Input.Internal.Type.PHYSICAL:
                    return GetPhysicalButtonDelta(buttonIndex);
                case Calsavia.Input.Internal.Type.VIRTUAL:
                    return GetVirtualButtonDelta(buttonIndex - PhysicalButtonCount);
                default:
                    throw new ArgumentOutOfRangeException("input implementation of type " + Type + " does not support button with index " + buttonIndex);
            }
        }

        public float GetAxisDelta(int axisIndex)
        {
            switch (GetAxisType(axisIndex))
            {
                case Calsavia.Input.Internal.Type.PHYSICAL:
                    return GetPhysicalAxisDelta(axisIndex);
                case Calsavia.Input.Internal.Type.VIRTUAL:
                    return GetVirtualAxisDelta(axisIndex - PhysicalAxisCount);
                default:
                    throw new ArgumentOutOfRangeException("input implementation of type " + Type + " does not support axis with index " + axisIndex);
            }
        }

        protected float GetVirtualAxisDelta(int axisIndex)
        {
            float retval = 0f;
            // A press on the negative side or a release on the positive side both push toward -1,
            // and the mirrored pair pushes toward +1. Releasing the positive button alone gives
            // -1, while pressing both in the same frame gives 0.
            if (GetButtonDelta(m_VirtualAxes[axisIndex].NegativeButtonIndex) == ButtonStateChange.PRESSED
                || GetButtonDelta(m_VirtualAxes[axisIndex].PositiveButtonIndex) == ButtonStateChange.RELEASED)
            {
                retval -= 1;
            }
            if (GetButtonDelta(m_VirtualAxes[axisIndex].PositiveButtonIndex) == ButtonStateChange.PRESSED
                || GetButtonDelta(m_VirtualAxes[axisIndex].NegativeButtonIndex) == ButtonStateChange.RELEASED)
            {
                retval += 1;
            }
            return Mathf.Clamp(retval, -1, 1);
        }

        protected abstract ButtonStateChange GetPhysicalButtonDelta(int buttonIndex);

        protected abstract float GetPhysicalAxisDelta(int axisIndex);

        protected abstract bool GetIsVirtualButtonDown(int buttonIndex);

        protected abstract ButtonStateChange GetVirtualButtonDelta(int buttonIndex);

        /// <summary>
        /// Derived classes that override Awake must call this base, or the list and both events
        /// stay null.
        /// </summary>
        protected virtual void Awake()
        {
            m_VirtualAxes = new List<VirtualAxis>();
            m_OnAxisInputEvent = new AxisInputEvent();
            m_OnButtonInputEvent = new ButtonInputEvent();
        }

        protected virtual void Update()
        {
        }

        protected virtual void FixedUpdate()
        {
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so events reflect the complete frame.
        /// Overrides must call base to keep events firing, as the keyboard implementation does
        /// before it stores the mouse position.
        /// </summary>
        protected virtual void LateUpdate()
        {
            InvokeInputEvents();
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnEnable()
        {
        }

        private void InvokeInputEvents()
        {
            // Dispatch order is physical buttons, virtual buttons, physical axes, then virtual
            // axes. Listener indices are relative to their type's range, not the combined space,
            // and unchanged buttons or zero deltas raise nothing.
            for (int i = 0; i < PhysicalButtonCount; i++)
            {
                var delta = GetPhysicalButtonDelta(i);
                if (delta != ButtonStateChange.NO_CHANGE)
                {
                    m_OnButtonInputEvent.Invoke(this, Calsavia.Input.Internal.Type.PHYSICAL, i, delta);
                }
            }

            for (int i = 0; i < VirtualButtonCount; i++)
            {
                var delta = GetVirtualButtonDelta(i);
                if (delta != ButtonStateChange.NO_CHANGE)
                {
                    m_OnButtonInputEvent.Invoke(this, Calsavia.Input.Internal.Type.VIRTUAL, i, delta);
                }
            }

            for (int i = 0; i < PhysicalAxisCount; i++)
            {
                var delta = GetPhysicalAxisDelta(i);
                if (delta != 0)
                {
                    m_OnAxisInputEvent.Invoke(this, Calsavia.Input.Internal.Type.PHYSICAL, i, delta);
                }
            }

            // Virtual axis deltas come from button edges, so an axis raises an event only in the
            // frame a bound button goes down or up, not while it is held.
            for (int i = 0; i < VirtualAxisCount; i++)
            {
                var delta = GetVirtualAxisDelta(i);
                if (delta != 0)
                {
                    m_OnAxisInputEvent.Invoke(this, Calsavia.Input.Internal.Type.VIRTUAL, i, delta);
                }
            }
        }
    }
}
