/*
 * Checks how the beasts in level 1 behave, starting from checkpoint 1 through LevelTests.Continue:
 * the shadow beast's view cone, its chase and kill, the bat beast's response to sounds and its
 * calming down, aggression points built from heard sounds that decay over time, and the shadow
 * beast's patrol order. Each test takes the beast of the wanted type from the scene and often
 * records its state entries with a listener. It then moves the game on with host commands or bare
 * frames and asserts on states, positions and alertness. Sound lets the puzzle manager spread a
 * noise, which is the path the beasts' hearing gets its input from.
 */
using System.Collections.Generic;
using System.Linq;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.PathFinding;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;
using Xunit;

namespace ProjectLight.Tests
{
    public class BeastTests : GameTest
    {
        /// <summary>
        /// Returns whatever FindObjectOfType gives for the type, which these tests treat as the
        /// level's one beast of that kind.
        /// </summary>
        private static T Beast<T>() where T : AggressiveEntity
        {
            return Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// The listener adds the entity's current state each time one is entered and keeps adding
        /// for as long as the entity lives, so the list returned here fills while later frames run.
        /// </summary>
        private static List<StateType> Record(Entity entity)
        {
            var entered = new List<StateType>();
            entity.AddStateEnteredListener((e, previous) => entered.Add(e.CurrentStateType));
            return entered;
        }

        // A sound the level's puzzle manager spreads, from a point that far to the beast's left (away from the player).
        private static GameObject Sound(AggressiveEntity beast, float distance, float intensity)
        {
            var source = new GameObject("Noise");
            source.transform.position = beast.transform.position + Vector3.left * distance;
            // The new object is passed as the sound's source, so a hearing detector measures
            // distance from the point set above; returning it lets a test reuse that position.
            PuzzleManager.CURRENT.PlaySound(intensity, source);
            return source;
        }

        [Fact]
        public void ShadowBeastSeesChasesAndKillsThePlayer()
        {
            // The first player object is kept so the test can check later that the kill destroyed
            // it.
            GameObject player = LevelTests.Continue(1);
            ShadowBeast beast = Beast<ShadowBeast>();
            List<StateType> entered = Record(beast);

            // It sees half its view angle to each side, not beyond.
            VisualTargetDetector eyes = beast.GetComponent<VisualTargetDetector>();
            Transform origin = eyes.RaycastOrigin;
            // Both points are 4 units away; 50 degrees off forward must be visible and 80 degrees
            // must not, so half the view angle lies between 50 and 80 degrees.
            Assert.True(eyes.IsPointVisible(origin.position + Quaternion.Euler(0f, 50f, 0f) * origin.forward * 4f));
            Assert.False(eyes.IsPointVisible(origin.position + Quaternion.Euler(0f, 80f, 0f) * origin.forward * 4f));

            // The walk right and the long wait give the beast time to notice the player, chase and
            // reach them.
            Keys("D 120", "wait 300");

            // Only states whose enum value is at least CHASING's are kept, which drops the calmer
            // states; the first two of those must be CHASING and then ATTACKING.
            Assert.Equal(new[] { StateType.CHASING, StateType.ATTACKING }, entered.Where(s => s >= StateType.CHASING).Take(2));
            // Unity's overloaded == makes a destroyed object equal null, so this passes only if
            // the old player was destroyed.
            Assert.True(player == null);
            // Toolbox now holds a fresh player at (0,0,50), the point where LevelTests expects
            // checkpoint 1.
            Assert.True((Toolbox.Instance.m_Player.transform.position - new Vector3(0f, 0f, 50f)).magnitude < 0.1f);
        }

        [Fact]
        public void BatBeastSearchesBarkingThenCalmsToIdle()
        {
            LevelTests.Continue(1);
            BatBeast bat = Beast<BatBeast>();
            List<StateType> entered = Record(bat);

            Sound(bat, 4f, 10f);
            // Two frames are enough for the bat to switch to SEARCHING, start the repeating Bark
            // invoke and set its movement animation running.
            Frames(2);
            Assert.Equal(StateType.SEARCHING, bat.CurrentStateType);
            Assert.True(bat.IsInvoking("Bark"));
            Assert.True(bat.GetComponentInChildren<Animator>().GetFloat("movementSpeed") > 0f);

            Frames(600);
            // Distinct keeps first-seen order, so within 600 frames the bat must pass through
            // SEARCHING, LOOKING and IDLE in that order and enter no other state.
            Assert.Equal(new[] { StateType.SEARCHING, StateType.LOOKING, StateType.IDLE }, entered.Distinct());
            Assert.True((bat.transform.position - new Vector3(-20f, 0f, 38f)).magnitude < 1f);
            Assert.False(bat.IsInvoking("Bark"));
            Assert.True(bat.Alertness < 0.05f);
        }

        [Fact]
        public void BatBeastStatesLetGoWhenLeftAndSearchWithoutAPoint()
        {
            LevelTests.Continue(1);
            BatBeast bat = Beast<BatBeast>();

            // The look target zeroed after looking ended leaves the beast as calm as it was.
            bat.AggravateEntity(bat.transform.position + Vector3.left * 3f, 0.01f);
            // LOOKING is entered and left in the same call sequence, with no frame run between the
            // two calls.
            bat.EnterState(StateType.LOOKING);
            bat.EnterState(StateType.IDLE);
            Frames(30);
            Assert.Empty(bat.GetAllAggressionPoints());
            Assert.True(bat.Alertness < 0.02f);

            // With no aggression point, the search goes where the beast last perceived something.
            bat.EnterState(StateType.SEARCHING);
            // This is asserted as soon as EnterState returns, so the destination is set when the
            // state is entered, not on a later frame.
            Assert.Equal(bat.GetMostRecentPerceivedPosition(), bat.NavAgent.destination);
        }

        [Fact]
        public void NearerSoundsAreLouderAndAddUpAsAggressionPoints()
        {
            LevelTests.Continue(1);
            BatBeast bat = Beast<BatBeast>();
            var heard = new List<float>();
            // Only the second argument of the listener, the intensity, is recorded; the raw value
            // is ignored.
            bat.GetComponent<HearingTargetDetector>().AddHearSoundListener((source, intensity, raw) => heard.Add(intensity));

            // The final assertion expects the highest point 0.2 above the near source, not at the
            // source itself.
            Vector3 near = Sound(bat, 2f, 10f).transform.position + Vector3.up * 0.2f;
            GameObject far = Sound(bat, 8f, 10f);
            Sound(bat, 12f, 10f);
            // Of the sounds at 2, 8 and 12 units, only two are heard, so the 12-unit one is out of
            // hearing reach while the 8-unit one is within it.
            Assert.Equal(2, heard.Count);
            Assert.True(heard[0] > heard[1] && heard[1] > 0f);
            // Alertness equals the sum of the heard intensities to 4 decimals, so each heard sound
            // adds its full intensity.
            Assert.Equal(heard.Sum(), bat.Alertness, 4);
            Assert.Equal(near, bat.GetHighestAggressionPoint());

            // Adding heard[0] at the far point keeps the count at 2, so the same position adds to
            // its existing point instead of creating a new one; with intensities of 5 and 2, for
            // example, the far point reaches 7 and overtakes the near point's 5.
            bat.AggravateEntity(far.transform.position, heard[0]);
            Assert.Equal(2, bat.GetAllAggressionPoints().Count());
            Assert.Equal(heard[0] + heard[1], bat.GetAggressionForPoint(bat.GetHighestAggressionPoint()), 4);

            // Each point loses its aggression over time and is dropped at zero.
            Frames(50 * (int)((heard[0] + heard[1]) / 0.05f + 1));
            Assert.Empty(bat.GetAllAggressionPoints());
        }

        [Fact]
        public void ShadowBeastPatrolsItsPathNodesInTurn()
        {
            LevelTests.Continue(1);
            ShadowBeast beast = Beast<ShadowBeast>();
            Pathnode[] nodes = PuzzleManager.CURRENT.GetAllPathnodes();
            var visits = new List<int>();

            for (int f = 0; f < 800; f++)
            {
                Frames(1);
                // FindIndex returns the first node within 1 unit, or -1 while the beast is between
                // nodes.
                int near = System.Array.FindIndex(nodes, n => (beast.transform.position - n.transform.position).magnitude < 1f);
                // A node is recorded only when it differs from the last recorded one, so standing
                // at a node for several frames counts once.
                if (near >= 0 && (visits.Count == 0 || visits[visits.Count - 1] != near))
                {
                    visits.Add(near);
                }
            }

            Assert.Equal(StateType.PATROLLING, beast.CurrentStateType);
            Assert.True(visits.Count >= 3);
            // Each step from one visit to the next must be +1 or -2, which allows a sequence such
            // as 0,1,2,0,1, with -2 meaning the jump from index 2 back to 0.
            Assert.All(visits.Skip(1).Select((v, i) => v - visits[i]), step => Assert.True(step == 1 || step == -2));
        }
    }
}
