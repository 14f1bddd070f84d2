// The state the game is in (Toolbox.m_CurrentGameState).
namespace Calsavia.ProjectLight
{
    public enum GameState
    {
        MAINMENU,
        LOADING,
        INGAME,
        PAUSED,
        EXITFROMMENU,
        EXITFROMGAME
    }
}
