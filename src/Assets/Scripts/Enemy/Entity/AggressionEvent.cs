// Events of an aggressive entity: aggravated at a point with an aggression, and a point's aggression zeroed.
using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Enemy.Entities
{
    public class AggressionEvent : UnityEvent<AggressiveEntity, Vector3, float> { }

    public class AggressiveEntityVectorEvent : UnityEvent<AggressiveEntity, Vector3> { }
}
