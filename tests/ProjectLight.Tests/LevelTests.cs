/*
 * Provides the helpers the other test classes import: Continue writes a save and settings for slot
 * 0 in the test's temporary folder and enters the level from the menu; Sounds counts live audio
 * events by path; Until runs frames up to a cap; WalkTo holds a key until the player passes a z
 * value; and Near asserts a distance. The tests here cover starting at the saved checkpoint,
 * camera offsets and sequences along the walk, scene streaming, checkpoint recording, death from
 * falls and reloading, ragdoll part lookup, and a few small scene objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsavia.Audio;
using Calsavia.ProjectLight;
using Calsavia.ProjectLight.Checkpoints;
using Calsavia.ProjectLight.Controller;
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.Serializable;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectLight.Tests
{
    // The level: its start at the save's checkpoint, checkpoints, death and reload, camera, streaming and small parts.
    public class LevelTests : GameTest
    {
        // Continue from the menu with this save in slot 0; returns the player once it stands at the checkpoint.
        internal static GameObject Continue(int checkpoint, int souls = 0, int highest = -1)
        {
            // highest defaults to -1, so Math.Max makes it equal to checkpoint unless a larger
            // value is given; Continue(0, 0, 2), for example, saves current 0 and highest 2.
            SaveLoad.SAVEGAME(new GameSaveData { m_CurrentCheckpoint = checkpoint, m_HighestCheckpoint = Math.Max(highest, checkpoint), m_SoulsObtained = souls }, 0);
            // The settings point the game at slot 0, so the menu's Continue loads the save written
            // just above.
            SaveLoad.SAVESETTINGS(new SettingsSaveData { m_CurrentSaveFile = 0 });
            NewRun();
            // A single Return takes the Continue path, where NewGame uses two.
            Keys("wait 100", "Return", "wait 200");
            return Toolbox.Instance.m_Player;
        }

        // Sounds started and not yet stopped.
        internal static int Sounds(string path)
        {
            // The count comes from AudioManager's private m_SoundEvents list through reflection,
            // so it depends on that field's name.
            return ((List<EventInstance>)SceneKit.Get(AudioManager.Instance, "m_SoundEvents")).Count(e => e.Path == path);
        }

        internal static void Until(Func<bool> done, int max = 1500)
        {
            // When max frames pass without done() becoming true, the loop simply stops; callers
            // must assert the outcome themselves.
            for (int i = 0; i < max && !done(); i++)
            {
                Engine.RunFrame();
            }
        }

        // Holds a key until the player has passed z.
        internal static void WalkTo(string key, float z)
        {
            Transform player = Toolbox.Instance.m_Player.transform;
            // Only "S" walks toward negative z; multiplying by sign turns the check for S toward
            // -2 into -z > 2, which is z < -2.
            float sign = key == "S" ? -1f : 1f;
            Keys("hold " + key);
            // If the player never passes z, Until gives up after its cap and the key is released
            // anyway.
            Until(() => player.position.z * sign > z * sign);
            Keys("release " + key);
        }

        internal static void Near(Vector3 expected, Vector3 actual, float within = 0.05f)
        {
            Assert.True(Vector3.Distance(expected, actual) < within, "expected " + expected + ", was " + actual);
        }

        static bool Loaded(string scene)
        {
            return SceneManager.GetSceneByName(scene).isLoaded;
        }

        static GameSaveData Save()
        {
            // Reads slot 0 back from disk, so the assertions see what the game actually saved.
            return SaveLoad.LOADGAME(0);
        }

        [Fact]
        public void ContinueStartsAtTheSavedCheckpointWithItsSouls()
        {
            GameObject player = Continue(1, 2);

            Assert.True(Loaded("Level_Puzzles"));
            Assert.False(Toolbox.Instance.m_IsAdditiveLoading);
            Near(new Vector3(0f, 0f, 50f), player.transform.position);
            Near(Vector3.forward, player.transform.forward);
            // On arrival the camera sits at the default offset (0,12,-10) from the player, within
            // 0.2.
            Near(player.transform.position + new Vector3(0f, 12f, -10f), Camera.main.transform.position, 0.2f);
            Assert.Equal(2, player.GetComponent<PlayerSoulsController>().ObtainedSouls);
            // Every soul in the scene follows the player and stays within 3 units.
            Assert.All(UnityEngine.Object.FindObjectsOfType<SoulController>(), s => Assert.True(Vector3.Distance(s.transform.position, player.transform.position) < 3f));
            Assert.False(Host.Find("SoulPodium2").GetComponent<SoulPodium>().Active);
        }

        [Fact]
        public void WalkingOnMovesTheCameraStreamsScenesAndReachesTheNextCheckpoint()
        {
            Continue(1);
            CameraController cam = Camera.main.GetComponent<CameraController>();

            // The camera offset changes at each z the walk passes; by z 72 a sequence has fixed it
            // at (0,8,66), and by z 86 it is back on the default offset.
            WalkTo("W", 59f);
            Assert.Equal(new Vector3(0f, 9f, -7f), cam.Offset);
            WalkTo("W", 64f);
            Assert.Equal(new Vector3(0f, 16f, -6f), cam.Offset);
            WalkTo("W", 72f);
            Assert.True(cam.IsSequence);
            Near(new Vector3(0f, 8f, 66f), cam.transform.position);
            WalkTo("W", 86f);
            Assert.False(cam.IsSequence);
            Assert.Equal(new Vector3(0f, 12f, -10f), cam.Offset);
            Assert.True(Loaded("Level_EyeDoor"));
            // Reaching checkpoint 2 records it as both the current and the highest checkpoint.
            Assert.Equal((2, 2), (Save().m_CurrentCheckpoint, Save().m_HighestCheckpoint));
            WalkTo("W", 89f);
            // Past z 89, five frames are enough for Level_Puzzles to unload, and its Husk goes
            // with it.
            Frames(5);
            Assert.False(Loaded("Level_Puzzles"));
            Assert.Null(Host.Find("Husk"));
            WalkTo("W", 96f);
            Frames(50);
            Near(new Vector3(0f, 10.5f, 86f), cam.transform.position);
        }

        [Fact]
        public void ACameraThatDoesNotFollowStaysAtItsStaticPosition()
        {
            Continue(1);
            CameraController cam = Camera.main.GetComponent<CameraController>();
            Transform area = Host.Find("CameraArea").transform;

            cam.SetOffset(new Vector3(0f, 16f, -6f), false, true, area);
            Keys("W 30", "wait 10");
            // Even while the player walks, the camera stays at the area's position plus the
            // offset.
            Near(area.position + new Vector3(0f, 16f, -6f), cam.transform.position);
        }

        [Fact]
        public void FallingOffTheEdgeKillsAndReloadsAtTheLastCheckpoint()
        {
            GameObject player = Continue(2);
            PlayerController pc = player.GetComponent<PlayerController>();

            // From checkpoint 2, walking back with S goes over the edge; Until caps the wait if
            // the player never dies.
            Keys("hold S");
            Until(() => pc.IsDead);
            Keys("release S");

            Assert.Equal(1, Sounds("event:/Player/Death"));
            // On death the body switches to ragdoll: the capsule is off, the main body is
            // kinematic, the animator is off and the hips are under physics.
            Assert.False(player.GetComponent<CapsuleCollider>().enabled);
            Assert.True(player.GetComponent<Rigidbody>().isKinematic);
            Assert.False(player.GetComponent<Animator>().enabled);
            Assert.False(Host.Find("Ragdoll_Hips").GetComponent<Rigidbody>().isKinematic);
            Assert.NotNull(Host.Find("DeathExplosion(Clone)"));
            // After 150 frames a new player object exists at the checkpoint 2 point, alive, with
            // only Level_EyeDoor loaded.
            Frames(150);
            GameObject again = Toolbox.Instance.m_Player;
            Assert.True(again && again != player);
            Near(new Vector3(0f, 0f, 84f), again.transform.position);
            Assert.False(again.GetComponent<PlayerController>().IsDead);
            Assert.True(Loaded("Level_EyeDoor") && !Loaded("Level_Puzzles"));
        }

        [Fact]
        public void OnlyLaterCheckpointsAreRecordedAndTheHighestIsKept()
        {
            GameObject player = Continue(0, 0, 2);
            Assert.Equal((0, 2), (Save().m_CurrentCheckpoint, Save().m_HighestCheckpoint));

            player.transform.position = new Vector3(0f, 0f, 45f);
            WalkTo("W", 52f);
            // Crossing checkpoint 1 makes it current while the highest stays 2, and the checkpoint
            // 0 component is disabled.
            Assert.Equal((1, 2), (Save().m_CurrentCheckpoint, Save().m_HighestCheckpoint));
            Assert.False(Host.Find("Checkpoint0").GetComponent<Checkpoint>().enabled);

            // Walking back past checkpoint 0 does not record it: both the save and Toolbox still
            // hold 1.
            player.transform.position = new Vector3(0f, 0f, 3f);
            WalkTo("S", -2f);
            Assert.Equal(1, Save().m_CurrentCheckpoint);
            Assert.Equal(1, Toolbox.Instance.m_CurrentCheckpoint);
        }

        [Fact]
        public void AFallLandsWithinTheKillDistanceAndKillsBeyondIt()
        {
            GameObject player = NewGame();
            PlayerController pc = player.GetComponent<PlayerController>();

            // A drop from y 15 is measured as a fall of 16, to one decimal, and the player lands
            // alive; the drop from y 25 below kills, so the kill distance lies between these two.
            player.transform.position = new Vector3(-10f, 15f, 0f);
            Frames(2);
            Until(() => !pc.IsInAir);
            // One more frame after touching ground lets the landing be handled before it is
            // checked.
            Frames(1);
            Assert.False(pc.IsDead);
            Assert.Equal(16f, pc.FallDistance, 1);
            Assert.True(pc.IsAdjustingPosition);

            // Sixty frames let the landing adjustment finish before the second drop.
            Frames(60);
            player.transform.position = new Vector3(-10f, 25f, 0f);
            Frames(2);
            Assert.True(pc.IsDead);
        }

        [Fact]
        public void RagdollPartsAreFoundInTheirOwnCharacter()
        {
            // Each character has a Hips child on layer 9, and its RagdollController is set to look
            // only on layer 9 for the part names given.
            Rigidbody Character(string name, params string[] parts)
            {
                GameObject go = SceneKit.Make(name, null, typeof(Animator), typeof(Rigidbody), typeof(CapsuleCollider), typeof(RagdollController));
                GameObject hips = SceneKit.Make("Hips", go.transform, typeof(Rigidbody), typeof(SphereCollider));
                hips.layer = 9;
                SceneKit.Set(go.GetComponent<RagdollController>(), "m_LayersToLookFor", (LayerMask)(1 << 9));
                SceneKit.Set(go.GetComponent<RagdollController>(), "m_PartNames", parts);
                return hips.GetComponent<Rigidbody>();
            }
            // Both characters have a part named Hips; the second also lists Tail, for which no
            // object exists.
            Rigidbody first = Character("First", "Hips"), second = Character("Second", "Tail", "Hips");
            SceneKit.Finish();
            Frames(1);

            // Turning on Hips for the second character makes only its own hips non-kinematic,
            // leaving the first character's same-named part as it was.
            second.transform.parent.GetComponent<RagdollController>().TogglePart("Hips", true);
            Assert.False(second.isKinematic);
            Assert.True(first.isKinematic);
        }

        [Fact]
        public void SmallPartsMove()
        {
            NewRun();
            Vector3 dust = Host.Find("MenuParticles").transform.position;
            Keys("wait 50");
            // The menu particles drift +1 on x during the 50 waits, to one decimal.
            Assert.Equal(dust.x + 1f, Host.Find("MenuParticles").transform.position.x, 1);
            Animator character = Host.Find("MenuCharacter").GetComponent<Animator>();
            Assert.Contains(character.parameters, p => p.name == "Blend");
            Assert.InRange(character.GetInteger("Blend"), 0, 3);

            Keys("Return", "wait 60", "Return", "wait 200");
            // Placing the player at z 21 and walking forward switches the brazier on and starts
            // its ambience sound.
            Toolbox.Instance.m_Player.transform.position = new Vector3(0f, 0f, 21f);
            Assert.False(Host.Find("Brazier").activeSelf);
            Keys("W 40");
            Assert.True(Host.Find("Brazier").activeSelf);
            Assert.Equal(1, Sounds("event:/Ambience/Brazier"));
        }
    }
}
