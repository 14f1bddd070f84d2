/*
 * Plays the level with key commands and checks the player's position, facing, controller flags and
 * how many sound events of each path are tracked, taking Sounds from LevelTests through a static
 * import. Each test starts from NewGame or Continue(1), so all distances are measured from those
 * starting points.
 */
using System.Linq;
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.Serializable;
using UnityEngine;
using Xunit;
using static ProjectLight.Tests.LevelTests;

namespace ProjectLight.Tests
{
    // The player in the level, with keys: moving, wall strafe, blocks, souls and rocks.
    public class PlayerTests : GameTest
    {
        [Fact]
        public void KeysMoveTheWayTheCameraLooksAndShiftRuns()
        {
            GameObject player = NewGame();

            // D alone moves along +x and turns the player to face that way, so z stays near 0.
            Keys("D 50");
            Vector3 walked = player.transform.position;
            Assert.True(walked.x > 2f && Mathf.Abs(walked.z) < 0.1f);
            Assert.True(player.transform.forward.x > 0.9f);
            Assert.True(Sounds("event:/Player/Footsteps/Walk") > 0);

            Keys("wait 30", "LeftShift S 50");
            // In the same 50 steps running covers more than 1.5 times the walked distance: if x
            // reached 3, z must fall by more than 4.5.
            Assert.True(walked.z - player.transform.position.z > 1.5f * walked.x);
            Assert.True(player.transform.forward.z < -0.9f);
            Assert.True(Sounds("event:/Player/Footsteps/Run") > 0);
        }

        [Fact]
        public void WalkingIntoAWallStrafesAlongItUntilTurningAway()
        {
            GameObject player = Continue(1);
            PlayerController pc = player.GetComponent<PlayerController>();

            // From checkpoint 1 the player walks forward and then left into a wall, which starts a
            // strafe at x = -3.5 facing left with one start sound.
            Keys("W 30", "wait 30", "A 100");
            Assert.True(pc.IsStrafing);
            Assert.Equal(1, Sounds("event:/Player/WallstrafeStart"));
            Assert.Equal(-3.5f, player.transform.position.x, 2);
            Near(Vector3.left, player.transform.forward);

            float z = player.transform.position.z;
            // A and W together slide along the wall: x stays at -3.5 while z grows by more than 2.
            Keys("A W 150");
            Assert.True(pc.IsStrafing);
            Assert.Equal(-3.5f, player.transform.position.x, 2);
            Assert.True(player.transform.position.z > z + 2f);
            // Pressing away from the wall with D ends the strafe.
            Keys("D 5");
            Assert.False(pc.IsStrafing);
        }

        [Fact]
        public void HoldingEAtABlockPushesAndPullsItIntoTheTrench()
        {
            GameObject player = NewGame();
            Transform block = Host.Find("Block").transform;

            Keys("D 60", "wait 30", "W 120", "wait 30", "A 12", "wait 30", "W 120");
            // This path brings the player up to the block, which rests at (3, 0.75, 16).
            Near(new Vector3(3f, 0.75f, 16f), block.position);
            // Holding E grabs the block, and W pushes it along z with dust particles playing and
            // one move sound.
            Keys("hold E", "W 60");
            float pushed = block.position.z;
            Assert.True(pushed > 16.3f);
            Assert.True(player.GetComponent<PlayerController>().IsPushPull);
            Assert.True(block.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.Equal(1, Sounds("event:/Puzzle/BlockMove"));
            Keys("S 60");
            // S pulls the block back more than 0.3.
            Assert.True(block.position.z < pushed - 0.3f);
            Keys("release E", "wait 10");
            Assert.False(player.GetComponent<PlayerController>().IsPushPull);
            float left = block.position.z;
            Keys("W 60");
            // With E released, walking forward leaves the block where it was.
            Assert.Equal(left, block.position.z, 2);

            // A long push with E drives the block into the trench, where it falls below y = 0 and
            // lands once.
            Keys("E W 250", "wait 60");
            Assert.True(block.position.y < 0f);
            Assert.Equal(1, Sounds("event:/Puzzle/BlockLanding"));
        }

        [Fact]
        public void ASoulTakenFromItsPodiumFollowsThePlayerAndIsSaved()
        {
            GameObject player = NewGame();
            SoulPodium podium = Host.Find("SoulPodium1").GetComponent<SoulPodium>();

            // This path reaches the first podium, and E takes its soul, turning the podium off.
            Keys("W 30", "wait 30", "A 25", "wait 30", "W 30", "wait 30", "E");
            Assert.False(podium.Active);
            Assert.Equal(1, player.GetComponent<PlayerSoulsController>().ObtainedSouls);
            // The soul count is written to slot 0 as soon as the soul is taken.
            Assert.Equal(1, SaveLoad.LOADGAME(0).m_SoulsObtained);
            Assert.Equal(1, Sounds("event:/Puzzle/Solved"));

            Keys("S 10", "D 150", "wait 100");
            GameObject soul = podium.SoulInstance;
            Assert.True(player.transform.position.x > 5f);
            // After walking away the soul stays within 3 units of the player, and the soul
            // tutorial object can no longer be found.
            Assert.True(Vector3.Distance(soul.transform.position, player.transform.position) < 3f);
            Assert.Null(Host.Find("SoulTutorial"));
        }

        [Fact]
        public void QAimsAndSpaceOrTheMouseThrowsARock()
        {
            GameObject player = NewGame();
            PlayerThrowableController rocks = player.GetComponent<PlayerThrowableController>();

            Keys("Q");
            // Q enables the throw controller and shows the trajectory line and target.
            Assert.True(rocks.enabled);
            Assert.True(Host.Find("TrajectoryLine(Clone)").activeInHierarchy && Host.Find("RockTarget(Clone)").activeInHierarchy);
            Keys("S 150");
            Vector3 aim = Host.Find("Rock target transform").transform.position - player.transform.position;
            aim.y = 0f;
            // Moving while aiming shifts the target, whose flat distance from the player stays
            // between about 5 and 12.
            Assert.InRange(aim.magnitude, 4.9f, 12.1f);
            Keys("Space", "wait 20");
            Assert.Equal(1, Sounds("event:/Player/Throw"));
            // Space throws exactly one rock, and once it lands aiming ends by itself.
            Assert.Single(Object.FindObjectsOfType<ThrowableRock>());
            Keys("wait 100");
            Assert.False(rocks.enabled);
            Assert.Equal(1, Sounds("event:/Objects/RockLanding"));

            Keys("Q", "mouse 100 100", "Mouse1 30", "Mouse0", "wait 20");
            // Aiming with the mouse and clicking throws too, giving the second throw sound.
            Assert.Equal(2, Sounds("event:/Player/Throw"));

            // A mouse button still held when aiming starts again throws nothing.
            Keys("wait 100", "hold Mouse0", "Q", "wait 20", "release Mouse0");
            Assert.True(rocks.enabled);
            Assert.Equal(2, Sounds("event:/Player/Throw"));
        }
    }
}
