// The pause menu's groups, in the order PlayerMenuController lists them.
namespace Calsavia.ProjectLight.Menu
{
    public enum PauseMenuState
    {
        MAIN,
        LOADGAME,
        OPTIONS
    }
}
