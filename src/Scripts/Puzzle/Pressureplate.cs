/*
 * A pressure plate that switches on when an object tagged Block, Player or Husk enters. Unless its
 * type is PRESS, it switches off when the last such object leaves. Each switch calls the base
 * TriggerTrigger, raises the matching plate event at the plate's position and sets the child
 * animator's IsActive flag.
 */
using UnityEngine;
using System.Collections.Generic;

using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Puzzle
{
    [RequireComponent(typeof(Collider))]
    /// <summary>
    /// Base class other triggers (plates and levers) may derive from.
    /// </summary>
    public class Pressureplate : Trigger
    {
        private Animator m_Anim;

        private List<GameObject> m_ActivatedObjects = new List<GameObject>();

        private void Awake()
        {
            // The animator is searched on children too, so the animated model can sit below the
            // collider object.
            m_Anim = GetComponentInChildren<Animator>();
        }
        private void OnTriggerEnter(Collider col)
        {
            if (col.gameObject.tag == "Block" || col.gameObject.tag == "Player" || col.gameObject.tag == "Husk")
            {
                // Only an enter while the list is empty can switch the plate on, and m_IsActive
                // blocks switching on again, such as for a PRESS plate still on after everything
                // has stepped off.
                if (m_ActivatedObjects.Count == 0)
                {
                    if (Debug)
                    {
                        print("trigger triggered by " + col.gameObject.name);
                    }
                    if (!m_IsActive)
                    {
                        TriggerTrigger(true);
                        EventManager.Instance.Triggerplate_Activate(transform.position);
                        m_Anim.SetBool("IsActive", true);
                    }
                }

                // Each object is recorded once, so a second collider on the same object does not
                // inflate the count.
                if (!m_ActivatedObjects.Contains(col.gameObject))
                {
                    m_ActivatedObjects.Add(col.gameObject);
                }
            }
        }
        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.tag == "Block" || other.gameObject.tag == "Player" || other.gameObject.tag == "Husk")
            {
                if (m_ActivatedObjects.Contains(other.gameObject))
                {
                    m_ActivatedObjects.Remove(other.gameObject);
                }

                // PRESS plates still remove the leaving object but return before deactivating, so
                // once pressed they stay on.
                if (m_Type == TriggerType.PRESS)
                    return;

                if (m_ActivatedObjects.Count == 0)
                {   
                    if (Debug)
                    {
                        print("trigger triggered by " + other.gameObject.name);
                    }

                    TriggerTrigger(false);
                    EventManager.Instance.Triggerplate_Deactivate(transform.position);
                    m_Anim.SetBool("IsActive", false);
                }
            }
        }
    }
}
