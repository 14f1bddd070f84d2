// What a save slot button does: start a new game or load one.
namespace Calsavia.ProjectLight.UI
{
    public enum GameButtonType
    {
        NEWGAME,
        LOADGAME
    }
}
