// State shared by the scenes, kept across scene loads.
using Calsavia.ProjectLight;
using UnityEngine;

public class Toolbox : Singleton<Toolbox>
{
    public GameObject m_Player;
    public GameObject m_BaseSceneObject;
    /// <summary>
    /// Starts at -1 until a slot is set; Checkpoint hands this value to SaveLoad as the slot to
    /// load and save.
    /// </summary>
    public int m_CurrentSaveGame = -1;
    public int m_CurrentCheckpoint;
    public bool m_LoadedCheckpoint;
    public bool m_LoadedMenuCheckpoint;
    public string[] m_CurrentLevelsToLoad;
    public GameState m_CurrentGameState;
    public bool m_AllowMenuInput = true;
    public Sprite m_LoadScreenSprite;
    public bool m_GameStart = true;
    public bool m_IsAdditiveLoading;

    /// <summary>
    /// Changed only by TogglePaused, which keeps it in step with Time.timeScale.
    /// </summary>
    private bool m_Paused;

    public bool GetPaused()
    {
        return m_Paused;
    }

    //Pausing stops game time
    public void TogglePaused()
    {
        m_Paused = !m_Paused;
        // Unpausing always sets the scale to 1, not to any scale that was in use before the pause.
        Time.timeScale = m_Paused ? 0f : 1f;
    }
}
