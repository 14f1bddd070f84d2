/*
 * Checks the level's pressure plates and the gate, portal, door, rune and brazier they drive,
 * first by pushing the block and walking the player onto the plates, then by stepping each plate
 * directly. Solid, DoorOpen and Glow each read one driven object's state, and Step sends the
 * trigger messages with the player's collider. A last test sends the husk's collider into the
 * rubble trigger and checks the bat beast's alertness.
 */
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;
using Xunit;

namespace ProjectLight.Tests
{
    // The puzzle area's plates and the listeners the level wires to them.
    public class PuzzleTests : GameTest
    {
        private static bool Solid(string name)
        {
            GameObject go = Host.Find(name);
            // An object counts as solid only when both its collider and its renderer are on.
            return go.GetComponent<Collider>().enabled && go.GetComponent<Renderer>().enabled;
        }

        private static bool DoorOpen()
        {
            // The door counts as open while its animator's IsActive parameter is true.
            return Host.Find("AnimatorDoor").GetComponent<Animator>().GetBool("IsActive");
        }

        private static float Glow()
        {
            return Host.Find("GlowRune").GetComponent<Renderer>().material.GetFloat("_GlowStrength");
        }

        private static void Step(string plate, bool on)
        {
            // Sends OnTriggerEnter or OnTriggerExit to the plate with the player's collider, as
            // the physics does when the player steps on or off.
            Engine.Broadcast(Host.Find(plate), on ? "OnTriggerEnter" : "OnTriggerExit", Toolbox.Instance.m_Player.GetComponent<Collider>());
        }

        [Fact]
        public void TheBlockAndThePlayerOnThePlatesOpenTheWayAndLightTheBrazier()
        {
            NewGame();

            // The block pushed into place sinks below -0.7 and holds one plate: the portal goes
            // while the gate stays.
            Keys("D 46", "wait 20", "W 180", "wait 20", "E W 260", "wait 20");
            Assert.True(Host.Find("Block").transform.position.y < -0.7f);
            Assert.False(Solid("Portal"));
            Assert.True(Solid("Gate"));

            // The player on a second plate opens the door, and with two plates held the gate opens
            // too.
            Keys("A 85", "wait 20", "W 40", "wait 30");
            Assert.True(DoorOpen());
            Assert.Equal(1, LevelTests.Sounds("event:/Puzzle/DoorOpen"));
            Assert.False(Solid("Gate"));

            // Stepping on the third plate closes the door, lights the brazier and the rune at 10,
            // and lets the player pass beyond z = 26.
            Keys("D 40", "wait 20", "W 60", "wait 20");
            Assert.False(DoorOpen());
            Assert.True(Host.Find("Brazier").activeSelf);
            Assert.Equal(10f, Glow());
            Assert.True(Toolbox.Instance.m_Player.transform.position.z > 26f);
        }

        [Fact]
        public void ThePlatesDriveEachListenerByItsCombination()
        {
            NewGame();
            // At the start every listener is off.
            Assert.True(Solid("Gate") && Solid("Portal") && !DoorOpen() && Glow() == 0f && !Host.Find("Brazier").activeSelf);

            // The door opens with A and, until its opening ends, closes when A is left.
            Step("PlateA", true);
            Assert.True(DoorOpen());
            Step("PlateA", false);
            Assert.False(DoorOpen());
            Step("PlateA", true);
            Frames(60);

            // Any two plates light the rune; A and B together open the gate for good; B held hides the portal.
            Assert.Equal(0f, Glow());
            // A and B held give the full glow of 10 and remove both gate and portal.
            Step("PlateB", true);
            Assert.Equal(10f, Glow());
            Assert.False(Solid("Gate") || Solid("Portal"));
            Step("PlateA", false);
            Step("PlateB", false);
            // Releasing both drops the glow to 0 and brings the portal back, while the gate and
            // the door, whose opening has ended, stay open.
            Assert.Equal(0f, Glow());
            Assert.False(Solid("Gate"));
            Assert.True(Solid("Portal") && DoorOpen());

            // C, pressed once, closes the locked door and lights the brazier for good.
            Step("PlateC", true);
            Step("PlateC", false);
            Assert.False(DoorOpen());
            Assert.True(Host.Find("Brazier").activeSelf);
        }

        [Fact]
        public void RubbleMakesAHuskSteppingOnItLoudEnoughForTheBatBeast()
        {
            NewGame();
            BatBeast bat = Object.FindObjectOfType<BatBeast>();

            // The husk's collider entering the rubble trigger stands for a husk stepping on it.
            Engine.Broadcast(Host.Find("Rubble"), "OnTriggerEnter", Host.Find("Husk").GetComponent<Collider>());

            Assert.True(bat.Alertness > 0.1f);
            // The bat beast's highest aggression point is 0.2 above the rubble's position.
            Assert.Equal(bat.GetHighestAggressionPoint(), Host.Find("Rubble").transform.position + Vector3.up * 0.2f);
        }
    }
}
