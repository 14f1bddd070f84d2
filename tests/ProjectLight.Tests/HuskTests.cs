/*
 * Continues level 1 at checkpoint 0 with one or two souls and drives husk control through host key
 * commands. Private fields of the player and tutorial components are read through SceneKit.Get to
 * check which husk is selected, which tutorial step is showing and where the soul links are. The
 * first test plays the whole sequence in order, so each assertion depends on the state left by the
 * step before. The other two tests place and turn the player by hand, one to check which husk E
 * picks and one to check that possession uses up an idle soul and that the release trigger gives
 * it back.
 */
using System.Collections.Generic;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.Puzzle;
using Calsavia.ProjectLight.Tutorial;
using UnityEngine;
using Xunit;
using static ProjectLight.Tests.LevelTests;

namespace ProjectLight.Tests
{
    // Possessing, ordering, swapping, selecting and releasing husks, and the tutorial that steps with them.
    public class HuskTests : GameTest
    {
        static Husk Named(string name)
        {
            return Host.Find(name).GetComponent<Husk>();
        }

        static Husk Selected(GameObject player)
        {
            // Reads the private m_SelectedHusk through reflection, so the test breaks if that
            // field is renamed.
            return (Husk)SceneKit.Get(player.GetComponent<PlayerHuskController>(), "m_SelectedHusk");
        }

        static int Step(string tutorial)
        {
            // Reads the tutorial element's private m_CurrentIndex, the step it is currently at.
            return (int)SceneKit.Get(Host.Find(tutorial).GetComponent<BaseTutorialElement>(), "m_CurrentIndex");
        }

        [Fact]
        public void EPossessesAndOrdersCSwapsTabSelectsAndTheTutorialFollows()
        {
            GameObject player = Continue(0, 2);
            PlayerSoulsController souls = player.GetComponent<PlayerSoulsController>();
            Husk tutorial = Named("TutorialHusk"), other = Named("Husk");

            Keys("W 120", "wait 30", "E", "wait 120");
            Assert.True(tutorial.IsPossessed);
            Assert.Equal(Husk.HuskOrder.FOLLOW, tutorial.CurrentOrder);
            // Of the two souls, one went into the husk and one is left idle.
            Assert.Equal(1, souls.IdleSoulCount);
            Assert.Equal(1, Sounds("event:/Husk/Possess"));
            Assert.Equal(1, Step("HuskTutorial"));
            // While the husk tutorial runs, the camera looks along the tutorial object's forward
            // direction.
            Near(Camera.main.transform.forward, Host.Find("HuskTutorial").transform.forward);

            // A second E on the husk already possessed changes its order from FOLLOW to STAY
            // instead of possessing again.
            Keys("E", "wait 80");
            Assert.Equal(Husk.HuskOrder.STAY, tutorial.CurrentOrder);
            Assert.Equal(2, Step("HuskTutorial"));

            Vector3 me = player.transform.position, it = tutorial.transform.position;
            // C swaps the positions of the player and the possessed husk, each within 0.1.
            Keys("C", "wait 100");
            Near(it, player.transform.position, 0.1f);
            Near(me, tutorial.transform.position, 0.1f);
            Assert.Equal(1, Sounds("event:/Husk/Swap"));

            Keys("W 30", "wait 30", "E", "wait 120");
            Assert.True(other.IsPossessed);
            // Both souls are now used and the husk possessed most recently becomes the selected
            // one.
            Assert.Equal(0, souls.IdleSoulCount);
            Assert.Same(other, Selected(player));
            // Tab moves the selection to the other husk and LeftControl moves it back; only the
            // LeftControl press advances SelectTutorial from step 0 to step 1.
            Keys("Tab", "wait 80");
            Assert.Same(tutorial, Selected(player));
            Assert.Equal(0, Step("SelectTutorial"));
            Keys("LeftControl", "wait 80");
            Assert.Same(other, Selected(player));
            Assert.Equal(1, Step("SelectTutorial"));
            Keys("wait 150");
            Assert.Null(Host.Find("HuskTutorial"));
            Assert.Null(Host.Find("SelectTutorial"));

            // With the first husk released, the other's link still runs from the player to it.
            PlayerHuskController husks = player.GetComponent<PlayerHuskController>();
            husks.ReleaseHusk(tutorial);
            Keys("D 30", "wait 10");
            // Soul links are stored by the husk's PossessedID, so this is the link that belongs to
            // the remaining husk.
            Transform link = ((GameObject[])SceneKit.Get(husks, "m_SoulLinks"))[other.PossessedID].transform;
            Vector3 attach = ((Transform)SceneKit.Get(husks, "m_AttachToTransform")).position;
            // The link sits halfway between the player's attach point and the husk's link
            // position, within 0.3; for an attach point at (0,1,0) and a husk link at (4,1,0),
            // that is (2,1,0).
            Near((attach + other.SoulLinkPosition) / 2f, link.position, 0.3f);
        }

        [Fact]
        public void ThePossessedHuskIsTheNearestInFrontWithinReach()
        {
            GameObject player = Continue(0, 2);
            Husk behind = Named("TutorialHusk"), ahead = Named("Husk");
            Vector3 a = behind.transform.position, b = ahead.transform.position;

            // The player stands 2.2 units short of the ahead husk on the line from the behind husk
            // to it, facing it, so the behind husk is at the player's back.
            player.transform.position = b - (b - a).normalized * 2.2f;
            player.transform.rotation = Quaternion.LookRotation(b - a);
            Keys("E", "wait 120");
            Assert.True(ahead.IsPossessed && !behind.IsPossessed);
            // This E toggles the ahead husk to STAY, which shows it does not reach for the husk
            // behind.
            Keys("E", "wait 80");
            Assert.Equal(Husk.HuskOrder.STAY, ahead.CurrentOrder);

            // Now the player is 3.2 units behind the behind husk; E there does nothing, and after
            // walking closer E possesses it, so 3.2 units is beyond reach.
            player.transform.position = a - (b - a).normalized * 3.2f;
            player.transform.rotation = Quaternion.LookRotation(b - a);
            Keys("E", "wait 120");
            Assert.False(behind.IsPossessed);
            Keys("W 15", "E", "wait 120");
            Assert.True(behind.IsPossessed);
        }

        [Fact]
        public void APossessedHuskTakesAFreeSoulAndTheReleaseTriggerFreesIt()
        {
            GameObject player = Continue(0, 1);
            PlayerSoulsController souls = player.GetComponent<PlayerSoulsController>();
            Husk first = Named("TutorialHusk"), second = Named("Husk");
            // Sets the trigger to disable itself on its first enter.
            SceneKit.Set(Host.Find("HuskRelease").GetComponent<HuskReleaseTrigger>(), "m_DisableOnEnter", true);
            // Puts the player 2 units on -z of the husk with identity rotation, facing +z, so the
            // husk is straight ahead and within reach.
            void PressEBehind(Husk husk)
            {
                player.transform.position = husk.transform.position - Vector3.forward * 2f;
                player.transform.rotation = Quaternion.identity;
                Keys("E", "wait 120");
            }

            Keys("W 120", "wait 30", "E", "wait 120");
            Assert.True(first.IsPossessed);
            Assert.Equal(0, souls.IdleSoulCount);
            GameObject podiumSoul = Host.Find("SoulPodium2").GetComponent<SoulPodium>().SoulInstance;
            // The soul that is not the podium's is the one the player spent, and it must hover
            // within 2 units of the possessed husk.
            GameObject soul = System.Array.Find(Object.FindObjectsOfType<SoulController>(), s => s.gameObject != podiumSoul).gameObject;
            Assert.True(Vector3.Distance(soul.transform.position, first.transform.position) < 2f);

            PressEBehind(second);
            // With the only soul in use, E at the second husk possesses nothing.
            Assert.False(second.IsPossessed);

            // Standing at (0,0,77) for two frames fires the release trigger, sending the husk into
            // its roam state and freeing the soul.
            player.transform.position = new Vector3(0f, 0f, 77f);
            Frames(2);
            Assert.False(first.IsPossessed);
            Assert.IsType<HuskRoamState>(first.CurrentState);
            Assert.Equal(1, souls.IdleSoulCount);

            // Set to disable on enter, the trigger frees husks the first time only.
            PressEBehind(first);
            Assert.True(first.IsPossessed);
            // Leaving the trigger and entering it again does not release the husk, because the
            // trigger disabled itself the first time.
            player.transform.position = new Vector3(0f, 0f, 70f);
            Frames(2);
            player.transform.position = new Vector3(0f, 0f, 77f);
            Frames(2);
            Assert.True(first.IsPossessed);
        }
    }
}
