/*
 * Continues level 2 from its eye-door checkpoint with a chosen number of souls. It reads the orbs'
 * material emission and the podium's height to check that each soul lights an orb and that only
 * three souls let the podium rise. Pressing E at the raised podium disables the eye door
 * controller, spawns lasers and leads to the finish scene. A separate test walks the player toward
 * the eye to check that it turns toward the player and shoots only once the player is close
 * enough, after which the player respawns.
 */
using System.Linq;
using Calsavia.ProjectLight.Enemy.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectLight.Tests
{
    // The eye door and the finale at its podium.
    public class FinaleTests : GameTest
    {
        private static float Emission(int orb)
        {
            // Reads the "emission" float of the orb's material; the assertions treat 3.5 as lit
            // and 0.5 as unlit.
            return Host.Find("Orb" + orb).GetComponent<Renderer>().material.GetFloat("emission");
        }

        [Fact]
        public void ThreeSoulsRaiseThePodiumAndEThereClosesTheEyeAndEndsOnTheFinishScreen()
        {
            LevelTests.Continue(2, 3);
            Transform podium = Host.Find("Podium").transform;
            Assert.True(Enumerable.Range(0, 3).All(i => Emission(i) == 3.5f));
            Assert.Equal(0f, podium.position.y);

            Keys("W 230", "wait 20");
            // After the walk, the podium must have risen to 0.9, to three decimals.
            Assert.Equal(0.9f, podium.position.y, 3);

            Keys("E", "wait 340");
            Assert.Equal(1, LevelTests.Sounds("event:/Puzzle/Progress"));
            LevelTests.Near(new Vector3(8f, 5f, 102f), Camera.main.transform.position);
            // Four SoulLaser clones must be alive in the scene at this point.
            Assert.Equal(4, Engine.AllGameObjects.Count(g => g.name == "SoulLaser(Clone)"));
            Assert.False(Object.FindObjectOfType<EyeDoorController>().enabled);

            Keys("wait 200");
            Assert.Equal("PrototypeFinish", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheEyeFollowsThePlayerInSightAndShootsWithinRange()
        {
            GameObject player = LevelTests.Continue(2);
            Transform eye = Host.Find("EyeContainer").transform;

            Keys("A 40", "wait 20", "W 150");
            Assert.True(Host.Find("EyeDoor").GetComponent<Animator>().GetBool("IsActive"));
            Assert.True(Vector3.Angle(eye.forward, player.transform.position - eye.position) < 10f);
            // During the first approach the eye only follows the player; no shot sound has started
            // yet.
            Assert.Equal(0, LevelTests.Sounds("event:/EyeDoor/Shoot"));

            Keys("W 150");
            // After 150 more steps forward the player is within range, and exactly one shot sound
            // is playing.
            Assert.Equal(1, LevelTests.Sounds("event:/EyeDoor/Shoot"));
            LevelTests.Until(() => player == null);
            Keys("wait 60");
            // The respawned player stands at (0,0,84), the point where LevelTests expects
            // checkpoint 2.
            LevelTests.Near(new Vector3(0f, 0f, 84f), Toolbox.Instance.m_Player.transform.position);
        }

        [Fact]
        public void EachSoulLightsAnOrbAndOnlyTheThirdLetsThePodiumRise()
        {
            LevelTests.Continue(2, 1);
            // With one soul, only the first orb is lit.
            Assert.Equal(new[] { 3.5f, 0.5f, 0.5f }, Enumerable.Range(0, 3).Select(Emission));

            Keys("W 230", "wait 20");
            // With fewer than three souls, the same walk that raised the podium leaves it at
            // height 0.
            Assert.Equal(0f, Host.Find("Podium").transform.position.y);
        }
    }
}
