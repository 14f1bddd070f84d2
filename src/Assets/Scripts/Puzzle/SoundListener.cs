// Something under a PuzzleManager that hears the sounds played in it.
using UnityEngine;

namespace Calsavia.ProjectLight.Puzzle
{
    public interface SoundListener
    {
        void OnSoundPlayed(float rawIntensity, GameObject source);
    }
}
