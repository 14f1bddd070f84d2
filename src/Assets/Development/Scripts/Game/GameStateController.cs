using Calsavia.Audio;
using Calsavia.ProjectLight.Checkpoints;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Menu;
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.Puzzle;
using Calsavia.ProjectLight.Serializable;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Calsavia.ProjectLight.Game
{
    /// <summary>
    /// Hanldes all state related functions of the game
    /// </summary>
    public class GameStateController : MonoBehaviour
    {
        //The images for the checkpoints
        [Header("Checkpoint Images")]
        [SerializeField]
        private Sprite[] m_CheckpointSprites;

        //Is placed on the base level of the build
        [Header("Should game scenes be loaded additively?")]
        [SerializeField]
        private bool m_IsAdditive;

        //Is placed if the player starts the game from a different scene
        [Header("Initial scenes to load")]
        [SerializeField]
        private string[] m_AdditionalScenes;

        //Keeps track of the async level load
        private AsyncOperation m_Async;

        /// <summary>
        /// Set by StartLevelLoad once the reload is staged. LoadLevelSequence waits on it before it
        /// lets the reloaded scene activate.
        /// </summary>
        private bool m_LevelLoaded;
        //Accessible static instance
        private static GameStateController M_INSTANCE;

        //The player controller
        private PlayerController m_Player;
        //The checkpoint controller
        private CheckpointController m_CheckController;

        /// <summary>
        /// Accessible static instance
        /// </summary>
        public static GameStateController INSTANCE
        {
            get { return M_INSTANCE; }
        }

        /// <summary>
        /// The instance is assigned before any additive load starts, so LoadSceneTrigger and other
        /// callers can reach INSTANCE while scenes stream in.
        /// </summary>
        private void Awake()
        {
            //Assign static instance
            M_INSTANCE = this;
            // Both must be present. SetPlayerToCurrentCheckpoint uses the CheckpointController on
            // this object and a PlayerController in the scene without null checks.
            m_CheckController = GetComponent<CheckpointController>();
            m_Player = FindObjectOfType<PlayerController>();

            //Assign base scene to the toolbox
            Singleton<Toolbox>.Instance.m_BaseSceneObject = GameObject.Find("BaseSceneParentObject");
            //Check if we are starting from the editor. If so, setup some defaults
            if (Singleton<Toolbox>.Instance.m_CurrentSaveGame < 0)
            {
                // A negative slot means no save was picked, so this falls back to slot 0 and takes
                // its stored checkpoint.
                Debug.LogWarning("Game was started without a game save, starting game from save slot 0");
                Singleton<Toolbox>.Instance.m_CurrentSaveGame = 0;
                GameSaveData saveData = SaveLoad.LOADGAME(Singleton<Toolbox>.Instance.m_CurrentSaveGame);
                Singleton<Toolbox>.Instance.m_CurrentCheckpoint = saveData.m_CurrentCheckpoint;
            }

            //When loading additively, start loading
            if (m_IsAdditive)
            {
                //If we have already loaded a checkpoint, use the saved scenes
                if (Singleton<Toolbox>.Instance.m_LoadedCheckpoint)
                {
                    // A loaded checkpoint takes priority over the override.
                    // SetPlayerToCurrentCheckpoint uses the same priority, so the loaded scenes
                    // and the spawn point stay in agreement.
                    m_AdditionalScenes = Singleton<Toolbox>.Instance.m_CurrentLevelsToLoad;
                    print("Loaded game from checkpoint");
                }
                else if(m_CheckController.ShouldOverrideCheckpoint) //We are startin in a different level, thus requiring different scenes to be loaded
                {
                    print("Loaded game with override settings");
                    m_AdditionalScenes = m_CheckController.GetOverrideScenesToLoad();
                }
                else //We are starting the beginning of the game, use the current checkpoint
                {
                    print("Loaded game from no checkpoint & no override");
                    m_AdditionalScenes = m_CheckController.GetScenesToLoad(Singleton<Toolbox>.Instance.m_CurrentCheckpoint);
                }

                // Stays true until SetupScenesAdditive has placed the player and faded out.
                Singleton<Toolbox>.Instance.m_IsAdditiveLoading = true;

                // The returned operations are not kept. Completion is checked by scene name in
                // SetupScenesAdditive, and names that are already loaded are skipped with a
                // warning.
                for (int i = 0; i < m_AdditionalScenes.Length; i++)
                {
                    LoadSceneAsyncAdditive(m_AdditionalScenes[i]);
                }
            }
        }

        private void Start()
        {
            // Without additive loading, the checkpoints are expected to be in the scene already,
            // so the player is placed at once.
            if (m_IsAdditive)
            {
                StartCoroutine(SetupScenesAdditive());
            }
            else
            {
                SetPlayerToCurrentCheckpoint();
                CameraController cam = Camera.main.GetComponent<CameraController>();
                if (cam)
                    cam.SetStandardPosition();

                GetComponent<PlayerMenuController>().FadeOutImages();

            }
        }

        private IEnumerator SetupScenesAdditive()
        {
            bool ready = false;

            // This only ends when every listed name reports isLoaded. A name that never loads
            // keeps the coroutine waiting forever. An empty list finishes after one frame.
            while (!ready)
            {
                bool loaded = true;

                for (int i = 0; i < m_AdditionalScenes.Length; i++)
                {
                    if (!SceneManager.GetSceneByName(m_AdditionalScenes[i]).isLoaded)
                    {
                        loaded = false;
                        break;
                    }
                }

                ready = loaded;
                // The coroutine yields even on the pass that succeeds, so the player is placed at
                // least one frame after the last scene reports loaded.
                yield return null;
            }

            // This has to come after all scenes are loaded, because the puzzle managers and
            // checkpoints it looks up live in those scenes.
            SetPlayerToCurrentCheckpoint();

            //Waits half a second to let all scripts init and start
            yield return new WaitForSeconds(0.5f);

            CameraController cam = Camera.main.GetComponent<CameraController>();
            if (cam)
                cam.SetStandardPosition();

            GetComponent<PlayerMenuController>().FadeOutImages();

            Singleton<Toolbox>.Instance.m_IsAdditiveLoading = false;
            // Menu input is only re-enabled here, after the fade has started.
            Singleton<Toolbox>.Instance.m_AllowMenuInput = true;
        }

        //Changes the player to the current checkpoint
        private void SetPlayerToCurrentCheckpoint()
        {
            PuzzleManager puzzleManager = null;
            int checkPointID = -1;

            //Check if override is applied
            if (!Singleton<Toolbox>.Instance.m_LoadedCheckpoint && m_CheckController.ShouldOverrideCheckpoint)
            {
                checkPointID = m_CheckController.OverrideCheckpointID;
                puzzleManager = m_CheckController.GetOverridePuzzleManager();
                print("Set player to override checkpoint");
            }
            else //Else use the default checkpoint
            {
                checkPointID = Singleton<Toolbox>.Instance.m_CurrentCheckpoint;
                puzzleManager = m_CheckController.GetManagerForCheckpoint(Singleton<Toolbox>.Instance.m_CurrentCheckpoint);
                print("Set player to current checkpont: " + Singleton<Toolbox>.Instance.m_CurrentCheckpoint);
            }

            //Set the current manager, for new spawned puzzles
            PuzzleManager.SET_MANAGER(puzzleManager);

            //Gets the current checkpoint of the puzzle manager
            Checkpoint currentCheckpoint = puzzleManager.GetCheckPointByID(checkPointID);
            //Sets the player position
            m_Player.transform.position = currentCheckpoint.GetSpawnPosition();
            //Sets the player rotation
            m_Player.transform.rotation = Quaternion.LookRotation(currentCheckpoint.GetSpawnDirection());

            //Sets initial souls object to the player
            m_Player.GetComponent<PlayerSoulsController>().SpawnInitialSouls();

            // This logs the Toolbox checkpoint even when the override id was used for the spawn.
            Debug.Log("Player started from checkpoint: " + Singleton<Toolbox>.Instance.m_CurrentCheckpoint);
        }

        /// <summary>
        /// Kills the player and waits before reloading the level
        /// </summary>
        /// <param name="waitTimeuntilLoad">The time untill the current level reloads</param>
        public void PlayerDeath(float waitTimeuntilLoad = 1.0f)
        {
            // This guard stops a second death from starting a second reload.
            if (!m_Player.IsDead)
            {
                StartCoroutine(KillPlayer(waitTimeuntilLoad));
            }
            else
            {
                Debug.LogWarning("Killplayer function was called after player was already killed!");
            }
        }

        //Calls the player to die and waits a seconds
        private IEnumerator KillPlayer(float time)
        {
            m_Player.Kill();

            //Send the event that the player died
            Singleton<EventManager>.Instance.PlayerDeath(m_Player.transform.position);

            yield return new WaitForSeconds(time);
            LoadLatestCheckpoint();
        }

        //Restarts the game and loads the latest checkpoint
        private void LoadLatestCheckpoint()
        {
            LoadCheckpoint(Singleton<Toolbox>.Instance.m_CurrentCheckpoint);
        }

        /// <summary>
        /// Loads the given checkpoint and reloads the game.
        /// </summary>
        /// <param name="id"></param>
        public void LoadCheckpoint(int id, float extrawaittime = 0.5f)
        {
            // Stored in Toolbox before the reload, so the next Awake takes its m_LoadedCheckpoint
            // branch and loads these scenes.
            Singleton<Toolbox>.Instance.m_CurrentLevelsToLoad = m_CheckController.GetScenesToLoad(id);

            //Save checkpoint
            GameSaveData saveData = SaveLoad.LOADGAME(Singleton<Toolbox>.Instance.m_CurrentSaveGame);
            // The save is written before the reload begins, so dying again or quitting resumes
            // from this checkpoint.
            saveData.m_CurrentCheckpoint = id;
            SaveLoad.SAVEGAME(saveData, Singleton<Toolbox>.Instance.m_CurrentSaveGame);

            //Reset the current player state
            Singleton<Toolbox>.Instance.m_CurrentGameState = GameState.LOADING;

            //Start coroutine
            StartCoroutine(LoadLevelSequence(extrawaittime));
            // Both coroutines run in parallel. StartLevelLoad stages the reload, and
            // LoadLevelSequence waits at least extrawaittime and then for m_LevelLoaded before it
            // activates the scene.
            StartCoroutine(StartLevelLoad(id));
        }

        /// <summary>
        /// Starts loading the levels
        /// </summary>
        /// <returns></returns>
        private IEnumerator StartLevelLoad(int id)
        {
            Debug.Log("Started loading level: " + SceneManager.GetActiveScene().name);

            //Setup loading screen
            Singleton<Toolbox>.Instance.m_AllowMenuInput = false;
            // These Toolbox values are read by Awake and SetPlayerToCurrentCheckpoint after the
            // reload.
            Singleton<Toolbox>.Instance.m_LoadedCheckpoint = true;
            Singleton<Toolbox>.Instance.m_CurrentCheckpoint = id;
            // Only ids inside the sprite array change the load screen. Any other id keeps the
            // previous sprite.
            if (id < m_CheckpointSprites.Length)
            {
                Singleton<Toolbox>.Instance.m_LoadScreenSprite = m_CheckpointSprites[id];
            }

            // Reloads the active scene by build index. While activation is off, Unity holds
            // progress at 0.9, which is why the loop below compares against 0.9 and not 1.
            m_Async = SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex);
            m_Async.allowSceneActivation = false;

            float loadtime = 0f;
            while (m_Async.progress < 0.9f)
            {
                // This only counts 0.1 steps, so the logged time is rounded up to tenths of a
                // second.
                loadtime += 0.1f;
                // Uses unscaled time, so a timeScale of zero does not stall the load.
                yield return new WaitForSecondsRealtime(0.1f);
            }

            m_LevelLoaded = true;
            Debug.Log("Level load complete, took " + loadtime + " seconds");
        }

        /// <summary>
        /// Controlls the allowance of the level and the loading screen
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private IEnumerator LoadLevelSequence(float time)
        {
            //Await the given time
            yield return new WaitForSecondsRealtime(time);
            while (!m_LevelLoaded)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }

            //Unpause if in pause mode
            if (Singleton<Toolbox>.Instance.GetPaused())
            {
                // The pause is cleared before activation so that the reloaded scene does not start
                // in the paused state.
                Singleton<Toolbox>.Instance.TogglePaused();
            }

            //Stop sounds & music before unloading scene
            AudioManager.Instance.StopAllMusic(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            AudioManager.Instance.StopAllSound(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            // Activation is the last step, and it only happens after the wait, the load and the
            // audio stop requests.
            m_Async.allowSceneActivation = true;
        }

        /// <summary>
        /// Loads a level additively
        /// </summary>
        /// <param name="name">The scene to load name</param>
        public AsyncOperation LoadSceneAsyncAdditive(string name)
        {
            // Returns null when the scene is already loaded, so callers must check for null before
            // using the operation.
            if (!SceneManager.GetSceneByName(name).isLoaded)
            {
                print("load scene " + name);
                return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            }
            else
            {
                Debug.LogWarning("The scene: " + name + " is already loaded!");
                return null;
            }
        }

        /// <summary>
        /// Unloads a scene async.
        /// </summary>
        /// <param name="name"></param>
        public AsyncOperation UnloadSceneAsync(string name)
        {
            // Returns null when the scene is not loaded.
            if (SceneManager.GetSceneByName(name).isLoaded)
            {
                return SceneManager.UnloadSceneAsync(name);
            }
            else
            {
                Debug.LogWarning("The scene: " + name + " is not loaded!");
                return null;
            }
        }

        /// <summary>
        /// Gets the checkpoint images.
        /// </summary>
        /// <returns></returns>
        public Sprite[] GetCheckpointImages()
        {
            return m_CheckpointSprites;
        }
    }
}
