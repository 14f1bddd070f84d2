// A checkpoint in a PuzzleManager's children: reached by the player while enabled, it becomes the save's checkpoint.
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.Puzzle;
using Calsavia.ProjectLight.Serializable;
using UnityEngine;

namespace Calsavia.ProjectLight.Checkpoints
{
    /// <summary>
    /// Needs a trigger collider for OnTriggerEnter. The object must sit under a PuzzleManager,
    /// which OnTriggerEnter looks up.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class Checkpoint : MonoBehaviour
    {
        [Header("Checkpoint id (order in the game)")]
        [SerializeField]
        private int m_ID;

        //Where the player spawns and faces (forward), this transform when not set
        [Header("Spawn point")]
        [SerializeField]
        private Transform m_SpawnPoint;

        public int GetID()
        {
            return m_ID;
        }

        public void SetEnabled(bool value)
        {
            // The component's enabled flag doubles as the "can still be reached" flag checked in
            // OnTriggerEnter.
            enabled = value;
        }

        public Vector3 GetSpawnPosition()
        {
            return (m_SpawnPoint ? m_SpawnPoint : transform).position;
        }

        public Vector3 GetSpawnDirection()
        {
            return (m_SpawnPoint ? m_SpawnPoint : transform).forward;
        }

        private void OnTriggerEnter(Collider col)
        {
            // Unity still sends trigger messages to disabled components, so the enabled check is
            // what makes a disabled checkpoint inert.
            if (!enabled || !col.GetComponent<PlayerController>())
                return;

            int slot = Singleton<Toolbox>.Instance.m_CurrentSaveGame;
            Singleton<Toolbox>.Instance.m_CurrentCheckpoint = m_ID;

            // Loads the whole save, changes two fields and writes it back, keeping the rest.
            // Reaching 2 with a highest of 5 sets current to 2 and keeps highest at 5.
            GameSaveData saveData = SaveLoad.LOADGAME(slot);
            saveData.m_CurrentCheckpoint = m_ID;
            saveData.m_HighestCheckpoint = Mathf.Max(saveData.m_HighestCheckpoint, m_ID);
            SaveLoad.SAVEGAME(saveData, slot);

            // Runs after saving, so the save is written even if no PuzzleManager is found above
            // and this call throws.
            GetComponentInParent<PuzzleManager>().DisableCheckPointsBefore(m_ID);
            Debug.Log("Reached checkpoint: " + m_ID);
        }
    }
}
