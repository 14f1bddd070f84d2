// The game's input actions; LightInputClass maps each to a key or pad button.
namespace Calsavia.ProjectLight.Input
{
    public enum Action
    {
        PAUSE,
        MENU_UP,
        MENU_DOWN,
        MENU_LEFT,
        MENU_RIGHT,
        MENU_CONFIRM,
        MENU_BACK,
        INTERACT,
        ACTIVATE_THROW,
        THROW_ROCK,
        HUSK_POSSESS,
        HUSK_STAY,
        HUSK_FOLLOW,
        HUSK_SWAP,
        HUSK_NEXT,
        HUSK_PREVIOUS,
        SPRINT
    }
}
