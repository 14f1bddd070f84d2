/*
 * Reads the audio manager's private sound list and music dictionary through SceneKit.Get while the
 * game moves from menu to level and while events are stopped or end on their own. The first test
 * also sets the sound, music and master volumes and shows that they multiply into each playing
 * event's volume, and that focus loss mutes events. The second checks that stopped or finished
 * events leave both lists.
 */
using System.Collections.Generic;
using System.Linq;
using Calsavia.Audio;
using FMOD.Studio;
using UnityEngine;
using Xunit;

namespace ProjectLight.Tests
{
    // The AudioManager's sounds and music as the game plays them through the EventManager.
    public class SoundTests : GameTest
    {
        private static List<EventInstance> Sounds()
        {
            return (List<EventInstance>)SceneKit.Get(AudioManager.Instance, "m_SoundEvents");
        }

        private static Dictionary<string, EventInstance> Music()
        {
            return (Dictionary<string, EventInstance>)SceneKit.Get(AudioManager.Instance, "m_MusicEvents");
        }

        private static float Volume(EventInstance e)
        {
            float volume;
            e.getVolume(out volume);
            return volume;
        }

        [Fact]
        public void TheMenuMusicGivesWayToTheLevelAndVolumesReachPlayingAndNewEvents()
        {
            NewRun();
            Keys("wait 100");
            // The menu music instance is kept so its release can be checked once the level has
            // started.
            EventInstance menu = Music()["event:/Music/MainMenu"];

            Keys("Return", "wait 60", "Return", "wait 200");
            // Starting the level releases the menu music and leaves the level ambience as the only
            // music.
            Assert.False(menu.isValid());
            EventInstance ambience = Assert.Single(Music(), m => m.Key == "event:/Ambience/Level").Value;
            EventInstance moan = Sounds().First(e => e.Path == "event:/Husk/Moan");
            FMOD.ATTRIBUTES_3D at;
            moan.get3DAttributes(out at);
            // The husk's moan is placed at the husk's z position.
            Assert.Equal(Host.Find("TutorialHusk").transform.position.z, at.position.z);

            AudioManager.Instance.SoundVolume = 0.5f;
            AudioManager.Instance.MusicVolume = 0.8f;
            AudioManager.Instance.MasterVolume = 0.5f;
            // The volumes multiply: sound 0.5 times master 0.5 gives 0.25, and music 0.8 times
            // master 0.5 gives 0.4.
            Assert.Equal((0.25f, 0.4f), (Volume(moan), Volume(ambience)));

            // Focus gained without a loss keeps the volumes; a loss mutes them until focus returns.
            Engine.Broadcast(AudioManager.Instance.gameObject, "OnApplicationFocus", true);
            Assert.Equal(0.25f, Volume(moan));
            Engine.Broadcast(AudioManager.Instance.gameObject, "OnApplicationFocus", false);
            Assert.Equal(0f, Volume(moan));
            Engine.Broadcast(AudioManager.Instance.gameObject, "OnApplicationFocus", true);
            Assert.Equal(0.25f, Volume(moan));

            Keys("W 30");
            // A footstep started after the change also plays at 0.25.
            Assert.Equal(0.25f, Volume(Sounds().Last(e => e.Path == "event:/Player/Footsteps/Walk")));
        }

        [Fact]
        public void StoppedEventsLeaveTheListsAndFinishedOnesAreCleared()
        {
            NewGame();
            AudioManager audio = AudioManager.Instance;
            EventInstance moan = Sounds().First(e => e.Path == "event:/Husk/Moan");
            EventInstance ambience = Music()["event:/Ambience/Level"];

            // Stopping the same moan twice, and stopping a sound right after it starts, leave no
            // stale entry; asking for music already playing keeps the one ambience instance.
            audio.StopSound(moan);
            audio.StopSound(moan);
            audio.StopSound(audio.PlaySound("Player/Throw"));
            audio.PlayMusic("event:/Ambience/Level");
            Assert.False(moan.isValid());
            Assert.DoesNotContain(moan, Sounds());
            Assert.Same(ambience, Assert.Single(Music()).Value);

            // An event that ends by itself (as a one-shot does) is released within a second.
            EventInstance step = audio.PlaySound("event:/Player/Throw", Vector3.zero);
            step.stop(STOP_MODE.ALLOWFADEOUT);
            ambience.stop(STOP_MODE.ALLOWFADEOUT);
            // Stopped with fade-out, both events end on their own; after 60 steps the manager has
            // released them and removed them from its lists.
            Frames(60);
            Assert.False(step.isValid() || ambience.isValid());
            Assert.DoesNotContain(step, Sounds());
            Assert.Empty(Music());

            // StopAllSound empties the sound list.
            audio.StopAllSound();
            Assert.Empty(Sounds());
        }
    }
}
