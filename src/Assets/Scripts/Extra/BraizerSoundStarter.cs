/*
 * Once at start, passes this object's world position to the EventManager singleton's
 * AmbienceBrasiers call.
 */
using UnityEngine;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight
{
    public class BraizerSoundStarter : MonoBehaviour
    {
        void Start()
        {
            Singleton<EventManager>.Instance.AmbienceBrasiers( transform.position );
        }
    }
}
