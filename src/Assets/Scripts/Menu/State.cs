// The main menu's groups, in the order MenuController lists them.
namespace Calsavia.ProjectLight.Menu
{
    public enum State
    {
        MAIN,
        NEWGAME,
        LOADGAME,
        OPTIONS,
        CREDITS,
        CONFIRM
    }
}
