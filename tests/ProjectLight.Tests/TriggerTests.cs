/*
 * Builds a player collider, a row of DefaultTrigger plates and one CustomEventTriggerListener
 * wired to them by setting private fields, then records each value the listener reports in
 * m_Heard. Step sends the enter and exit messages with the player collider, and each assertion
 * compares the recorded sequence of activations (true) and deactivations (false). Tests that build
 * more than once call Engine.Reset and clear m_Heard between builds.
 */
using System.Collections.Generic;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;
using Xunit;

namespace ProjectLight.Tests
{
    // TriggerData and TriggerListener's rules, with default triggers fed as the physics feeds them.
    public class TriggerTests : GameTest
    {
        /// <summary>
        /// Each listener callback appends its value, so the list keeps both order and repeats.
        /// </summary>
        private readonly List<bool> m_Heard = new List<bool>();
        private Collider m_Player;

        /// <summary>
        /// Plates take their types from types in order, each TriggerData points at its plate, and
        /// the listener starts inactive with the given combination, stay flag and required count.
        /// </summary>
        private DefaultTrigger[] Build(TriggerCombination combination, bool stayTriggered, int required, params TriggerType[] types)
        {
            m_Player = SceneKit.Make("Player", null, typeof(BoxCollider)).GetComponent<Collider>();
            m_Player.gameObject.tag = "Player";
            var triggers = new DefaultTrigger[types.Length];
            var data = new TriggerData[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                triggers[i] = SceneKit.Set(SceneKit.Make("Plate" + i, null, typeof(DefaultTrigger)).GetComponent<DefaultTrigger>(), "m_Type", types[i]);
                data[i] = SceneKit.Set(new TriggerData(), "m_Trigger", triggers[i]);
            }
            var listener = SceneKit.Make("Listener", null, typeof(CustomEventTriggerListener)).GetComponent<CustomEventTriggerListener>();
            SceneKit.Set(listener, "m_Triggers", data);
            SceneKit.Set(listener, "m_Combination", combination);
            SceneKit.Set(listener, "m_StayTriggered", stayTriggered);
            SceneKit.Set(listener, "m_IsActive", false);
            SceneKit.Set(listener, "m_TriggersRequired", required);
            SceneKit.Finish();
            // The recording callback is registered only after SceneKit.Finish has completed the
            // scene objects.
            listener.RegisterForTrigger(m_Heard.Add);
            return triggers;
        }

        private void Step(DefaultTrigger trigger, bool on)
        {
            Engine.Broadcast(trigger.gameObject, on ? "OnTriggerEnter" : "OnTriggerExit", m_Player);
        }

        [Fact]
        public void EachTypeActivatesAsItSays()
        {
            var t = Build(TriggerCombination.ANY, false, 0, TriggerType.HOLD);
            Step(t[0], true);
            Step(t[0], false);
            // HOLD reports on when entered and off when left.
            Assert.Equal(new[] { true, false }, m_Heard);

            Engine.Reset();
            m_Heard.Clear();
            t = Build(TriggerCombination.ANY, false, 0, TriggerType.PRESS);
            Step(t[0], true);
            Step(t[0], false);
            // PRESS reports once on entry and nothing on exit.
            Assert.Equal(new[] { true }, m_Heard);

            Engine.Reset();
            m_Heard.Clear();
            t = Build(TriggerCombination.ANY, false, 0, TriggerType.RELEASE);
            Step(t[0], true);
            Assert.Empty(m_Heard);
            Step(t[0], false);
            // RELEASE reports only when the plate is left.
            Assert.Equal(new[] { true }, m_Heard);

            Engine.Reset();
            m_Heard.Clear();
            t = Build(TriggerCombination.ANY, false, 0, TriggerType.HOLD_RELEASED);
            Step(t[0], true);
            Assert.Empty(m_Heard);
            Step(t[0], false);
            // HOLD_RELEASED, like RELEASE, reports only on exit.
            Assert.Equal(new[] { true }, m_Heard);
        }

        [Fact]
        public void AllNeedsEveryTriggerAndAnyOne()
        {
            var t = Build(TriggerCombination.ALL, false, 0, TriggerType.HOLD, TriggerType.HOLD);
            Step(t[0], true);
            Assert.Empty(m_Heard);
            Step(t[1], true);
            Step(t[0], false);
            // ALL turns on only once both plates are held and off as soon as one is left.
            Assert.Equal(new[] { true, false }, m_Heard);

            Engine.Reset();
            m_Heard.Clear();
            t = Build(TriggerCombination.ANY, false, 0, TriggerType.HOLD, TriggerType.HOLD);
            Step(t[1], true);
            Step(t[0], true);
            Step(t[1], false);
            // ANY turns on with the first plate and stays on while another is held, so leaving
            // t[1] with t[0] still held sends nothing.
            Assert.Equal(new[] { true }, m_Heard);
        }

        [Fact]
        public void SomeCountsTheRequiredTriggers()
        {
            // SOME with 2 required out of 3: one plate is not enough, and a second held plate
            // turns the listener on.
            var t = Build(TriggerCombination.SOME, false, 2, TriggerType.HOLD, TriggerType.HOLD, TriggerType.HOLD);
            Step(t[0], true);
            Assert.Empty(m_Heard);
            Step(t[2], true);
            Assert.Equal(new[] { true }, m_Heard);
        }

        [Fact]
        public void SimultaneousNeedsEveryTriggerActivatedWithinTheDelta()
        {
            var t = Build(TriggerCombination.SIMULTANEOUS, false, 0, TriggerType.HOLD, TriggerType.HOLD);
            // The window is 0.1, and the test expects the 30 steps between the first two presses
            // to exceed it while the later 2 steps fall inside it.
            SceneKit.Set(Object.FindObjectOfType<CustomEventTriggerListener>(), "m_MaxActivationTimeDelta", 0.1f);
            Frames(10);
            Step(t[0], true);
            Frames(30);
            Step(t[1], true);
            Assert.Empty(m_Heard);

            // Leaving both together is no activation.
            Step(t[0], false);
            Step(t[1], false);
            Assert.Empty(m_Heard);

            Frames(30);
            Step(t[0], true);
            Frames(2);
            Step(t[1], true);
            Assert.Equal(new[] { true }, m_Heard);
        }

        [Fact]
        public void StayTriggeredKeepsTheListenerOn()
        {
            var t = Build(TriggerCombination.ANY, true, 0, TriggerType.HOLD);
            Step(t[0], true);
            Step(t[0], false);
            // With stay-triggered set, leaving the plate sends no deactivation.
            Assert.Equal(new[] { true }, m_Heard);
        }
    }
}
