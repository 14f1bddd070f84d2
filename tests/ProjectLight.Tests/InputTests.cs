using Calsavia.ProjectLight.Input;
using UnityEngine;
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
            Assert.True(input.IsButtonDown(Action.INTERACT) && input.WasButtonPressed(Action.INTERACT));
            Assert.False(input.IsButtonDown(Action.THROW_ROCK));

            Frames(1);
            Assert.True(input.IsButtonDown(Action.INTERACT));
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
            Assert.Equal(new Vector2(-1f, 1f), input.MovementVector);

            input.EnableInput = false;
            Assert.Equal(Vector2.zero, input.MovementVector);
            Input.SetKey(KeyCode.W, false);
            Input.SetKey(KeyCode.A, false);
        }
    }
}
