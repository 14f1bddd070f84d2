// The game's sound events: each method plays its FMOD event through the AudioManager.
using System.Collections;
using Calsavia.Audio;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Event
{
    /// <summary>
    /// Every method hands a fixed FMOD path to AudioManager.Instance: methods taking a point play
    /// there, those taking a transform and rigidbody follow the object, and the rest play without a
    /// position. If no EventManager is in the scene, Instance creates one whose m_ProgressEvents is
    /// empty. It is not null, thanks to the field initializer.
    /// </summary>
    public class EventManager : Singleton<EventManager>
    {
        #region event paths
        /// <summary>
        /// FMOD Studio event paths; each must match an event path in the FMOD project exactly for
        /// the sound to be found.
        /// </summary>
        private const string PLAYER_WALK_STEP = "event:/Player/Footsteps/Walk";
        private const string PLAYER_RUN_STEP = "event:/Player/Footsteps/Run";
        private const string PLAYER_CROUCH_STEP = "event:/Player/Footsteps/Crouch";
        private const string PLAYER_WALLSTRAFE_STEP = "event:/Player/Footsteps/Wallstrafe";
        private const string PLAYER_TRAP_STEP = "event:/Player/Footsteps/Rubble";
        private const string PLAYER_WALLSTRAFE_START = "event:/Player/WallstrafeStart";
        private const string PLAYER_ENTER_SOUND_TRAP = "event:/Player/EnterRubble";
        private const string PLAYER_THROW = "event:/Player/Throw";
        private const string PLAYER_DEATH = "event:/Player/Death";
        private const string ROCK_LANDING = "event:/Objects/RockLanding";
        private const string HUSK_POSSESS = "event:/Husk/Possess";
        private const string HUSK_FOLLOW = "event:/Husk/Follow";
        private const string HUSK_STOP = "event:/Husk/Stay";
        private const string HUSK_SWAP = "event:/Husk/Swap";
        private const string HUSK_MOAN = "event:/Husk/Moan";
        private const string HUSK_FOOTSTEPS = "event:/Husk/Footsteps";
        private const string BEAST_GROWL = "event:/Beast/Growl";
        private const string BEAST_FOOTSTEPS = "event:/Beast/Footsteps";
        private const string BEAST_SEARCH = "event:/Beast/Search";
        private const string BATBEAST_LAUNCH = "event:/Beast/Launch";
        private const string DOOR_OPEN = "event:/Puzzle/DoorOpen";
        private const string DOOR_CLOSE = "event:/Puzzle/DoorClose";
        private const string TRIGGERPLATE_ACTIVATE = "event:/Puzzle/PressureplateDown";
        private const string TRIGGERPLATE_DEACTIVATE = "event:/Puzzle/PressureplateUp";
        private const string BLOCK_LOOP = "event:/Puzzle/BlockMove";
        private const string BLOCK_LANDING = "event:/Puzzle/BlockLanding";
        private const string PUZZLE_SOLVED = "event:/Puzzle/Solved";
        private const string PROGRESS = "event:/Puzzle/Progress";
        private const string EYEDOOR_SHOOT = "event:/EyeDoor/Shoot";
        private const string EYEDOOR_DEATH = "event:/EyeDoor/Death";
        private const string UI_SELECT = "event:/UI/Select";
        private const string UI_PRESS = "event:/UI/Press";
        private const string MAINMENU_MUSIC = "event:/Music/MainMenu";
        private const string LEVEL_AMBIENCE = "event:/Ambience/Level";
        private const string BRAZIER_AMBIENCE = "event:/Ambience/Brazier";
        #endregion

        //Wired in the scene to what the progress event moves (the camera)
        [Header("Progress events")]
        [SerializeField]
        private UnityEvent m_ProgressEvents = new UnityEvent();

        /// <summary>
        /// The one block loop started here, or null when none plays; a new loop always replaces it.
        /// </summary>
        private EventInstance m_BlockLoop;

        /// <summary>
        /// Read on every call rather than cached, so a recreated AudioManager singleton is picked
        /// up.
        /// </summary>
        private static AudioManager AUDIO
        {
            get { return AudioManager.Instance; }
        }

        #region player
        /// <summary>
        /// One-shot sounds: nothing is returned or kept, so they can't be stopped through this
        /// class.
        /// </summary>
        public void PlayerWalkStep(Vector3 position) { AUDIO.PlaySound(PLAYER_WALK_STEP, position); }
        public void PlayerRunStep(Vector3 position) { AUDIO.PlaySound(PLAYER_RUN_STEP, position); }
        public void PlayerCrouchStep(Vector3 position) { AUDIO.PlaySound(PLAYER_CROUCH_STEP, position); }
        public void PlayerWallStrafeStep(Vector3 position) { AUDIO.PlaySound(PLAYER_WALLSTRAFE_STEP, position); }
        public void PlayerTrapStep(Vector3 position) { AUDIO.PlaySound(PLAYER_TRAP_STEP, position); }
        public void PlayerWallstrafeStart(Vector3 position) { AUDIO.PlaySound(PLAYER_WALLSTRAFE_START, position); }
        public void PlayerEnterSoundTrap(Vector3 position) { AUDIO.PlaySound(PLAYER_ENTER_SOUND_TRAP, position); }
        public void PlayerThrowSound(Vector3 position) { AUDIO.PlaySound(PLAYER_THROW, position); }
        public void PlayerDeath(Vector3 position) { AUDIO.PlaySound(PLAYER_DEATH, position); }
        public void RockLandingSound(Vector3 position) { AUDIO.PlaySound(ROCK_LANDING, position); }
        #endregion

        #region husks
        public void HuskPossess(Vector3 position) { AUDIO.PlaySound(HUSK_POSSESS, position); }
        public void HuskCommandFollow(Vector3 position) { AUDIO.PlaySound(HUSK_FOLLOW, position); }
        public void HuskCommandStop(Vector3 position) { AUDIO.PlaySound(HUSK_STOP, position); }
        public void HuskSwap(Vector3 position) { AUDIO.PlaySound(HUSK_SWAP, position); }
        public void HuskFootsteps(Vector3 position) { AUDIO.PlaySound(HUSK_FOOTSTEPS, position); }

        //The moan follows the husk until StopHuskMoan
        public EventInstance HuskMoan(Transform husk, Rigidbody body)
        {
            // The returned instance is the only handle to this moan, so the caller must keep it to
            // stop it later.
            return AUDIO.PlaySound(HUSK_MOAN, husk, body);
        }

        public void StopHuskMoan(EventInstance moan)
        {
            // A null instance is ignored, so callers may pass whatever HuskMoan returned.
            if (moan != null)
                AUDIO.StopSound(moan);
        }
        #endregion

        #region beasts
        /// <summary>
        /// Follows the beast like the moan, but no handle is returned, so the growl can't be
        /// stopped early here.
        /// </summary>
        public void BeastGrowl(Transform beast, Rigidbody body) { AUDIO.PlaySound(BEAST_GROWL, beast, body); }
        public void BeastFootsteps(Vector3 position) { AUDIO.PlaySound(BEAST_FOOTSTEPS, position); }
        public void EnemyOnSearchEvent() { AUDIO.PlaySound(BEAST_SEARCH); }
        public void BatBeastLaunch(Vector3 position) { AUDIO.PlaySound(BATBEAST_LAUNCH, position); }
        #endregion

        #region puzzle
        public void DoorOpen(Vector3 position) { AUDIO.PlaySound(DOOR_OPEN, position); }

        //The door closes in as much time as it was opening: the sound lasts that long
        public void DoorClose(Vector3 position, float time)
        {
            // The stop is a coroutine on this component using WaitForSeconds, so it counts scaled
            // time: with a time of 2.5 it stops after 2.5 game seconds, and the count halts while
            // Toolbox pauses by setting timeScale to 0. If this object is disabled first, the
            // coroutine ends and the sound is not stopped here.
            EventInstance close = AUDIO.PlaySound(DOOR_CLOSE, position);
            if (close != null)
                StartCoroutine(StopAfter(close, time));
        }

        public void Triggerplate_Activate(Vector3 position) { AUDIO.PlaySound(TRIGGERPLATE_ACTIVATE, position); }
        public void Triggerplate_Deactivate(Vector3 position) { AUDIO.PlaySound(TRIGGERPLATE_DEACTIVATE, position); }

        //The block's sliding sound loops until StopBlocksound
        public void BlockInteractionLoop(Transform block, Rigidbody body)
        {
            // Stops any earlier loop first, since m_BlockLoop holds only one handle and a replaced
            // instance could no longer be stopped.
            StopBlocksound();
            m_BlockLoop = AUDIO.PlaySound(BLOCK_LOOP, block, body);
        }

        public void StopBlocksound()
        {
            if (m_BlockLoop != null)
                AUDIO.StopSound(m_BlockLoop);
            // Cleared after stopping so a repeated call does nothing.
            m_BlockLoop = null;
        }

        public void BlockLandingSound(Vector3 position) { AUDIO.PlaySound(BLOCK_LANDING, position); }
        /// <summary>
        /// Solved and progress sounds play without a position.
        /// </summary>
        public void ActivatePuzzleEvent() { AUDIO.PlaySound(PUZZLE_SOLVED); }

        //Plays the progress sound and triggers what the scene wired to it (camera moving)
        public void ActivateProgressEvent()
        {
            AUDIO.PlaySound(PROGRESS);
            // Listeners run right after the sound starts, one after another in the order they were
            // added.
            m_ProgressEvents.Invoke();
        }

        public void EyeDoorShoot(Vector3 position) { AUDIO.PlaySound(EYEDOOR_SHOOT, position); }
        public void EyeDoorDeath(Vector3 position) { AUDIO.PlaySound(EYEDOOR_DEATH, position); }
        #endregion

        #region ui, music and ambience
        public void OnUIElementSelected() { AUDIO.PlaySound(UI_SELECT); }
        public void OnUIElementPressed() { AUDIO.PlaySound(UI_PRESS); }
        /// <summary>
        /// Music and level ambience go through PlayMusic rather than PlaySound; the brazier
        /// ambience below is a positioned sound.
        /// </summary>
        public void MainMenuMusic() { AUDIO.PlayMusic(MAINMENU_MUSIC); }
        public void ActivateAmbienceEvent() { AUDIO.PlayMusic(LEVEL_AMBIENCE); }
        public void AmbienceBrasiers(Vector3 position) { AUDIO.PlaySound(BRAZIER_AMBIENCE, position); }
        #endregion

        /// <summary>
        /// Used by DoorClose to end the close sound after the door's closing time.
        /// </summary>
        private IEnumerator StopAfter(EventInstance instance, float time)
        {
            yield return new WaitForSeconds(time);
            // Stops the instance even if it already ended by itself.
            AUDIO.StopSound(instance);
        }
    }
}
