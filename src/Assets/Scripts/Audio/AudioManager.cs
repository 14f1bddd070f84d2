using System.Collections.Generic;
using UnityEngine;

using FMOD.Studio;

using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace Calsavia.Audio
{
    /// <summary>
    /// Lazily created singleton that owns every FMOD instance it starts. Sounds are kept in a list
    /// and music is keyed by event path. The volume applied is always the category volume times the
    /// master volume.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private static bool IS_APPLICATION_QUITTING = false;    //weird bug that caused an FMOD exception on application quit. This is a fix

        [SerializeField]
        private float m_SoundVolume = 1f;

        [SerializeField]
        private float m_MusicVolume = 1f;

        [SerializeField]
        private float m_MasterVolume = 1f;

        /// <summary>
        /// -1 means no master volume is stored; any value of 0 or more is applied again when focus
        /// returns.
        /// </summary>
        private float m_OldMasterVolume = -1f;

        private bool m_IsApplicationInFocus = true;

        private static AudioManager INSTANCE;



        //SFXs are events that don't play a constant sound. Keep them in a list so we can control those sounds from code if needed
        //example SFXs: coin drop, jumping, alpha stream hit

        private List<EventInstance> m_SoundEvents = new List<EventInstance>();



        //Music events should keep playing, like the bossfight music or an in/outdoor music

        private Dictionary<string, EventInstance> m_MusicEvents = new Dictionary<string, EventInstance>();



        /// <summary>
        /// gets the sound volume used in SFXs
        /// </summary>
        public float SoundVolume
        {
            get { return m_SoundVolume; }
            set 
            {
                m_SoundVolume = Mathf.Clamp(value, 0f, 1f);
                ResetSoundVolume();
            }
        }


        /// <summary>
        /// gets the music volume used in long playing events like underworld music or the boss fight music
        /// </summary>
        public float MusicVolume
        {
            get { return m_MusicVolume; }
            set
            {
                m_MusicVolume = Mathf.Clamp(value, 0f, 1f);
                ResetMusicVolume();
            }
        }


        /// <summary>
        /// gets the master volume
        /// </summary>
        public float MasterVolume
        {
            get { return m_MasterVolume; }
            set
            { 
                value = Mathf.Clamp(value, 0f, 1f);

                // While out of focus, the applied master volume stays 0 and the requested value is
                // kept for the refocus.
                if (m_IsApplicationInFocus)
                {
                    m_MasterVolume = value;
                    ResetMusicVolume();
                    ResetSoundVolume();
                }
                else
                    m_OldMasterVolume = value;
            }
        }



        public static AudioManager Instance
        {
            get
            {
                // Once quitting has begun no new GameObject is created, so callers can get null
                // during shutdown.
                if (INSTANCE == null && !IS_APPLICATION_QUITTING)
                {
                    GameObject go = new GameObject("AudioManagerInstance");
                    INSTANCE = go.AddComponent<AudioManager>();
                    // Kept across scene loads so the tracked instances stay reachable.
                    DontDestroyOnLoad(go);
                }

                return INSTANCE;
            }
        }



        /// <summary>
        /// Plays a sound at the listener's position
        /// </summary>
        /// <param name="path_">path to the FMOD sound event, starting with event:/</param>
        public EventInstance PlaySound(string path_)
        {
            try
            {
                EventInstance event_ = FMODUnity.RuntimeManager.CreateInstance(path_);
                

                // Example: sound 0.5 with master 0.8 starts the event at 0.4.
                event_.setVolume(m_SoundVolume * m_MasterVolume);
                event_.start();


                // Tracked so volume changes and StopAllSound reach it; RemoveOldSoundEvents
                // releases it once it reports stopped.
                m_SoundEvents.Add(event_);
                return event_;
            }
            catch(FMODUnity.EventNotFoundException)
            {
                Debug.LogWarning("no event with path: ' " + path_ + " '");
                // Callers must check for null, as the positional overloads below do.
                return null;
            }
        }



        /// <summary>
        /// Plays a sound at a certain position
        /// </summary>
        /// <param name="path_">path to the FMOD sound event, starting with event:/</param>
        /// <param name="position_">the position in the world where the sound is played</param>
        public EventInstance PlaySound(string path_, Vector3 position_)
        {
            EventInstance event_ = PlaySound(path_);

            if (event_ != null)
                event_.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position_));

            return event_;
        }


        /// <summary>
        /// Plays a sound and attaches it to a specific gameobject
        /// </summary>
        /// <param name="path_">path to the FMOD sound event, starting with event: /</param>
        /// <param name="toAttachTo_">transform to attach the sound event to</param>
        /// <param name="body_">Unity rigidbody</param>
        public EventInstance PlaySound(string path_, Transform toAttachTo_, Rigidbody body_)
        {
            EventInstance event_ = PlaySound(path_);

            if(event_ != null)
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(event_, toAttachTo_, body_);

            return event_;
        }



        /// <summary>
        /// Stops a specific sound
        /// </summary>
        /// <param name="soundEvent_">The source audio event</param>
        /// <param name="stopMode_">Kind of stop you want: ALLOWFADEOUT or IMMEDIATE</param>
        public void StopSound(EventInstance soundEvent_, STOP_MODE stopMode_ = STOP_MODE.ALLOWFADEOUT)
        {
            // An untracked instance that is null, stopping or stopped is only logged. An untracked
            // one still playing is stopped and released anyway.
            if (!m_SoundEvents.Remove(soundEvent_))
            {
                FMOD.Studio.PLAYBACK_STATE state = FMOD.Studio.PLAYBACK_STATE.STOPPED;
                if (soundEvent_ != null)
                    soundEvent_.getPlaybackState(out state);
                if (soundEvent_ == null || state == FMOD.Studio.PLAYBACK_STATE.STOPPING || state == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    Debug.LogWarning("this sound has already been stopped");
                    return;
                }
            }

            soundEvent_.stop(stopMode_);
            soundEvent_.release();
        }



        /// <summary>
        /// Stops all sounds playing at that time
        /// </summary>
        /// <param name="stopMode_">Kind of stop you want: ALLOWFADEOUT or IMMEDIATE</param>
        public void StopAllSound(STOP_MODE stopMode_ = STOP_MODE.ALLOWFADEOUT)
        {
            // The list is cleared after the loop because changing it during the foreach would
            // throw.
            foreach (EventInstance soundEvent in m_SoundEvents)
            {
                soundEvent.stop(stopMode_);
                soundEvent.release();
            }

            m_SoundEvents.Clear();
        }



        /// <summary>
        /// Plays the music event with the source given. Keeps track of the playing instances through a key value pair
        /// with the key being the path to the event, and the value the event itself
        /// </summary>
        /// <param name="path_">path to the source audio event</param>
        public void PlayMusic(string path_)
        {
            // Only one instance per path; a second request for a playing path is ignored.
            if (m_MusicEvents.ContainsKey(path_))
            {
                Debug.LogWarning("track \"" + path_ + "\" already playing");
                return;
            }

            try
            {
                EventInstance music_instance = FMODUnity.RuntimeManager.CreateInstance(path_);


                music_instance.setVolume(m_MusicVolume * m_MasterVolume);
                music_instance.start();

                // The path is the key that GetMusic and StopMusic look up.
                m_MusicEvents.Add(path_, music_instance);
            }
            catch (FMODUnity.EventNotFoundException)
            {
                Debug.LogWarning("no event with path: ' " + path_ + " '");
            }
        }


        /// <summary>
        /// Plays music at a certain position
        /// </summary>
        /// <param name="path_">path to the source audio event</param>
        /// <param name="position_">The position where the music is played from</param>
        public void PlayMusic(string path_, Vector3 position_)
        {
            // If the path was already playing, this moves the existing instance. If creation
            // failed, GetMusic logs and returns null, so no position is set.
            PlayMusic(path_);

            EventInstance music_ = GetMusic(path_);
            if (music_ != null)
                music_.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position_));
        }



        /// <summary>
        /// Gets music instance to communicate with FMOD - change instance properties.
        /// (nessecary for getting different music layers)
        /// </summary>
        /// <param name="path_">source audio event</param>
        public EventInstance GetMusic(string path_)
        {
            try
            {
                return m_MusicEvents[path_];
            }
            catch (KeyNotFoundException)
            {
                print("no music with path " + path_ + " is playing");
                return null;
            }
        }


        /// <summary>
        /// Stops a music instance, aka a currently playing media source
        /// </summary>
        /// <param name="path_">The source of the music to stop</param>
        /// <param name="stopMode_">Kind of stop you want: ALLOWFADEOUT or IMMEDIATE</param>
        public void StopMusic(string path_, STOP_MODE stopMode_ = STOP_MODE.ALLOWFADEOUT)
        {
            if (m_MusicEvents.ContainsKey(path_))
            {
                m_MusicEvents[path_].stop(stopMode_);
                m_MusicEvents[path_].release();
                m_MusicEvents.Remove(path_);
            }
            else
            {
                Debug.LogWarning("tried to stop music that wasn't playing: " + path_);
            }
        }



        /// <summary>
        /// Stops all music that is playing at that time
        /// </summary>
        /// <param name="stopMode_">Kind of stop you want: ALLOWFADEOUT or IMMEDIATE</param>
        public void StopAllMusic(STOP_MODE stopMode_ = STOP_MODE.ALLOWFADEOUT)
        {
            foreach (EventInstance instance in m_MusicEvents.Values)
            {
                instance.stop(stopMode_);
                instance.release();
            }

            m_MusicEvents.Clear();
        }



        /// <summary>
        /// Called by the SoundVolume and MasterVolume setters to reapply the product to every
        /// tracked sound.
        /// </summary>
        private void ResetSoundVolume()
        {
            foreach (EventInstance soundEvent in m_SoundEvents)
            {
                soundEvent.setVolume(m_SoundVolume * m_MasterVolume);
            }
        }


        private void ResetMusicVolume()
        {
            foreach (EventInstance musicEvent in m_MusicEvents.Values)
            {
                musicEvent.setVolume(m_MusicVolume * m_MasterVolume);
            }
        }


        private void Start()
        {
            // Both cleanups first run after 5 seconds, then every second.
            InvokeRepeating("RemoveOldSoundEvents", 5f, 1f);
            InvokeRepeating("RemoveOldMusicEvents", 5f, 1f);
        }



        private void OnApplicationQuit()
        {
            IS_APPLICATION_QUITTING = true;
        }


        private void OnApplicationFocus(bool hasFocus_)
        {
            // Order matters: the flag is set before restoring so the MasterVolume setter applies
            // the value instead of storing it again.
            if (hasFocus_)
            {
                m_IsApplicationInFocus = true;
                if (m_OldMasterVolume >= 0f)
                    MasterVolume = m_OldMasterVolume;
                m_OldMasterVolume = -1f;
            }
            else
            {
                // On focus loss, 0 is applied while the flag is still true so it reaches playing
                // instances; only then is the flag cleared.
                m_OldMasterVolume = MasterVolume;
                MasterVolume = 0f;
                m_IsApplicationInFocus = false;
            }
        }


        /// <summary>
        /// The list is rebuilt rather than edited during enumeration. Instances whose state cannot
        /// be read are dropped without being released.
        /// </summary>
        private void RemoveOldSoundEvents()
        {
            List<EventInstance> stillAlive = new List<EventInstance>();

            foreach(EventInstance instance in m_SoundEvents)
            {
                FMOD.Studio.PLAYBACK_STATE state;
                if(instance.getPlaybackState(out state) == FMOD.RESULT.OK)
                {
                    if(state != FMOD.Studio.PLAYBACK_STATE.STOPPED && state != FMOD.Studio.PLAYBACK_STATE.STOPPING)
                    {
                        stillAlive.Add(instance);
                    }
                    else
                    {
                        instance.release();
                    }
                }
            }

            m_SoundEvents = stillAlive;
        }


        /// <summary>
        /// Same rule as the sound cleanup, keeping each surviving instance under its path.
        /// </summary>
        private void RemoveOldMusicEvents()
        {
            Dictionary<string, EventInstance> stillAlive = new Dictionary<string, EventInstance>();

            foreach (KeyValuePair<string, EventInstance> keyValuePair in m_MusicEvents)
            {
                FMOD.Studio.PLAYBACK_STATE state;
                if (keyValuePair.Value.getPlaybackState(out state) == FMOD.RESULT.OK)
                {
                    if (state != FMOD.Studio.PLAYBACK_STATE.STOPPED && state != FMOD.Studio.PLAYBACK_STATE.STOPPING)
                    {
                        stillAlive.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                    else
                    {
                        keyValuePair.Value.release();
                        Debug.Log("killed old music");
                    }
                }
            }

            m_MusicEvents = stillAlive;
        }
    }
}
