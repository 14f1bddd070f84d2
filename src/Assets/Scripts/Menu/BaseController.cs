/*
 * Abstract menu controller that lets UI elements request hover selection by index.
 */
using UnityEngine;

namespace Calsavia.ProjectLight.Menu
{

public abstract class BaseController : MonoBehaviour
{
    public abstract void SetCurrentElementHover(int index);
}

}
