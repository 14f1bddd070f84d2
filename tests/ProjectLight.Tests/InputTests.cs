/*
 * Checks how key and pad state maps to game actions, first on the input classes alone and then in
 * a full run from the menu. LightInputClass covers keyboard actions, press and release edges and
 * WASD movement; BaseCompoundInputclass adds a connected pad beside the keyboard. Edge queries
 * hold only during the frame in which the state changed, so the tests set a state, assert, and
 * then run a frame before checking again. The last test starts the game with pad commands and
 * checks when the cursor shows or hides.
 */
using Calsavia.ProjectLight.Input;
using UnityEngine;
using XInputDevice;
using Xunit;

namespace ProjectLight.Tests
{
    public class InputTests : GameTest
    {
        [Fact]
        public void KeysGiveTheirActions()
        {
            var input = new LightInputClass();

            // A key's change is seen from when the host sets it until the end of that frame.
            Input.SetKey(KeyCode.E, true);
            // In the frame the key is set, the button reads as both held and just pressed.
            Assert.True(input.IsButtonDown(Action.INTERACT) && input.WasButtonPressed(Action.INTERACT));
            Assert.False(input.IsButtonDown(Action.THROW_ROCK));

            Frames(1);
            Assert.True(input.IsButtonDown(Action.INTERACT));
            // One frame later, the key still reads as held but no longer as just pressed.
            Assert.False(input.WasButtonPressed(Action.INTERACT));

            Input.SetKey(KeyCode.E, false);
            Assert.False(input.IsButtonDown(Action.INTERACT));
            Assert.True(input.WasButtonReleased(Action.INTERACT));
            Frames(1);
        }

        [Fact]
        public void WasdGivesTheMovementVector()
        {
            var input = new LightInputClass();

            Input.SetKey(KeyCode.W, true);
            Input.SetKey(KeyCode.A, true);
            // W gives +1 on y and A gives -1 on x, and the two combine into one vector.
            Assert.Equal(new Vector2(-1f, 1f), input.MovementVector);

            input.EnableInput = false;
            // With input disabled, the movement vector is zero even while keys are held.
            Assert.Equal(Vector2.zero, input.MovementVector);
            Input.SetKey(KeyCode.W, false);
            Input.SetKey(KeyCode.A, false);
        }

        [Fact]
        public void AConnectedPadGivesTheActionsBesideTheKeyboard()
        {
            // All connection flags are cleared first, so only pad 1 counts.
            System.Array.Clear(Pads.Connected, 0, Pads.COUNT);
            Pads.Connected[1] = true;
            var input = new BaseCompoundInputclass();
            Pads.Buttons[1] = PadButton.X | PadButton.A;
            Pads.LeftStick[1] = new Vector2(0.5f, 0f);
            Input.SetKey(KeyCode.W, true);

            // With X and A held, INTERACT, HUSK_POSSESS, THROW_ROCK and MENU_CONFIRM are down,
            // while PAUSE and MENU_BACK are not.
            Assert.True(input.WasButtonPressed(Action.INTERACT) && input.IsButtonDown(Action.HUSK_POSSESS));
            Assert.True(input.IsButtonDown(Action.THROW_ROCK) && input.IsButtonDown(Action.MENU_CONFIRM));
            Assert.False(input.IsButtonDown(Action.PAUSE) || input.IsButtonDown(Action.MENU_BACK));
            // The stick's x of 0.5 and W's y of 1 combine axis by axis.
            Assert.Equal(new Vector2(0.5f, 1f), input.MovementVector);

            Frames(1);
            Pads.Buttons[1] = PadButton.Start;
            Input.SetKey(KeyCode.W, false);
            Frames(1);
            // After the buttons change to Start alone and a frame runs, INTERACT shows a release
            // edge and PAUSE shows a press edge.
            Assert.True(input.WasButtonReleased(Action.INTERACT) && input.WasButtonPressed(Action.PAUSE));
            Pads.Connected[1] = false;
        }

        [Fact]
        public void APadPlaysTheGameAndTheCursorShowsOnMouseUseHidingOnKeysOutsideThePause()
        {
            NewRun();
            // Two A presses on pad 0 take the menu into the level, in the same way the Return
            // presses do in NewGame.
            Keys("pad 0 on", "wait 100", "pad 0 A", "wait 60", "pad 0 A", "wait 200");
            GameObject player = Toolbox.Instance.m_Player;
            Keys("stick 0 0 1", "wait 30", "stick 0 0 0", "wait 5");
            Assert.True(player.transform.position.z > 1.5f);

            Keys("mouse 10 10", "wait 1");
            // Moving the mouse shows the cursor, and a key press hides it again.
            Assert.True(Cursor.visible);
            Keys("W");
            Assert.False(Cursor.visible);

            Keys("pad 0 Start", "mouse 50 50", "wait 1", "S");
            // While paused, a key press after mouse movement leaves the cursor visible.
            Assert.True(Toolbox.Instance.GetPaused() && Cursor.visible);
            Keys("pad 0 Start", "mouse 80 80", "wait 1", "pad 0 off");
            // Unpausing hides the cursor even though the mouse moved just before.
            Assert.False(Toolbox.Instance.GetPaused() || Cursor.visible);
        }
    }
}
