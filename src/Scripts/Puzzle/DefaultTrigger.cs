/*
 * Counts tagged objects inside a trigger volume and reports to the base Trigger only on edges:
 * true when the first matching object enters, false when the last tracked one leaves. Trigger()
 * fires the true state directly without touching the count.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Calsavia.ProjectLight.Puzzle
{
    public class DefaultTrigger : Trigger
    {
        [SerializeField] private string[] m_Tags = new string[] { "Player" };

        List<GameObject> m_ObjectsInTrigger = new List<GameObject>();

        private void OnTriggerEnter(Collider other)
        {
            if (Debug)
            { 
                print(other.name + " entered trigger " + name);
            }

            foreach (var tag in m_Tags)
            {
                if (other.CompareTag(tag))
                {
                    // The Contains check keeps one entry per object, so a second enter from the
                    // same object (another collider, or a second matching tag) neither duplicates
                    // it nor fires again.
                    if (!m_ObjectsInTrigger.Contains(other.gameObject))
                    {
                        if (m_ObjectsInTrigger.Count == 0)
                        {
                            TriggerTrigger(true);
                        }

                        m_ObjectsInTrigger.Add(other.gameObject);
                    }
                }
            }
        }

        public void Trigger()
        {
            TriggerTrigger(true);
        }

        private void OnTriggerExit(Collider other)
        {
            // Exit skips the tag check because only objects recorded on enter are in the list; any
            // other object falls through.
            if (m_ObjectsInTrigger.Contains(other.gameObject))
            {
                m_ObjectsInTrigger.Remove(other.gameObject);
                if (m_ObjectsInTrigger.Count == 0)
                {
                    TriggerTrigger(false);
                }
            }
        }
    }
}
