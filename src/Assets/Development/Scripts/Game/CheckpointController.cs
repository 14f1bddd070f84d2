// The scenes and puzzle manager of each checkpoint, and the checkpoint to start from when a level is started elsewhere.
using System;
using System.Linq;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;

namespace Calsavia.ProjectLight.Checkpoints
{
    /// <summary>
    /// One entry of m_Checkpoints, looked up by m_ID in GetData; if two entries share an ID, only
    /// the first is ever found.
    /// </summary>
    [Serializable]
    public class CheckpointData
    {
        public int m_ID;
        public string[] m_ScenesToLoad;
        //The manager holding the checkpoint; found among the loaded ones when not set
        public PuzzleManager m_PuzzleManager;
    }

    /// <summary>
    /// Maps checkpoint IDs to the scenes they need and to the PuzzleManager that holds them, and
    /// also stores a separate override checkpoint for callers that check ShouldOverrideCheckpoint.
    /// </summary>
    public class CheckpointController : MonoBehaviour
    {
        [Header("Per checkpoint data")]
        [SerializeField]
        private CheckpointData[] m_Checkpoints;

        [Header("Override: start from this checkpoint instead")]
        [SerializeField]
        private bool m_OverrideCheckpoint;
        /// <summary>
        /// The override entry is used only through ShouldOverrideCheckpoint and the getters below;
        /// none of the per-ID lookups consult it.
        /// </summary>
        [SerializeField]
        private int m_OverrideCheckpointID;
        [SerializeField]
        private string[] m_OverrideScenesToLoad;
        [SerializeField]
        private PuzzleManager m_OverridePuzzleManager;

        public bool ShouldOverrideCheckpoint
        {
            get { return m_OverrideCheckpoint; }
        }

        public int OverrideCheckpointID
        {
            get { return m_OverrideCheckpointID; }
        }

        public string[] GetOverrideScenesToLoad()
        {
            return m_OverrideScenesToLoad;
        }

        public PuzzleManager GetOverridePuzzleManager()
        {
            // Unity's bool test treats a missing or destroyed override manager as unset, so lookup
            // then falls back to m_OverrideCheckpointID.
            return m_OverridePuzzleManager ? m_OverridePuzzleManager : GetManagerForCheckpoint(m_OverrideCheckpointID);
        }

        public string[] GetScenesToLoad(int id)
        {
            CheckpointData data = GetData(id);
            // An unknown ID gives an empty array, so callers can loop without a null check.
            return data != null ? data.m_ScenesToLoad : new string[0];
        }

        public PuzzleManager GetManagerForCheckpoint(int id)
        {
            CheckpointData data = GetData(id);
            if (data != null && data.m_PuzzleManager)
                return data.m_PuzzleManager;

            // Searches only active PuzzleManagers and takes the first whose GetCheckPointByID(id)
            // tests true; gives null when none match.
            return FindObjectsOfType<PuzzleManager>().FirstOrDefault(x => x.GetCheckPointByID(id));
        }

        private CheckpointData GetData(int id)
        {
            // Returns null when no entry has this ID, since CheckpointData is a class.
            return m_Checkpoints.FirstOrDefault(x => x.m_ID == id);
        }
    }
}
