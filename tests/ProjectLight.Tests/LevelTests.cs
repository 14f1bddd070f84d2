using UnityEngine;
using Xunit;

namespace ProjectLight.Tests
{
    public class LevelTests : GameTest
    {
        [Fact]
        public void NewGameStartsAtCheckpointZero()
        {
            GameObject player = NewGame();

            Assert.Equal(0, Toolbox.Instance.m_CurrentCheckpoint);
            Assert.True((player.transform.position - Vector3.zero).magnitude < 0.1f);
        }
    }
}
