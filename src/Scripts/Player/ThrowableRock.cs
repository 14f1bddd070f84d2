/*
 * Handles a thrown rock. It switches its collider on shortly after spawning. On every collision
 * with anything other than the player or an Entity, it reports a landing sound to the event and
 * puzzle systems and can spawn a short-lived hit effect at the contact point.
 */
using UnityEngine;
using Calsavia.ProjectLight.Enemy.Entities;
using System.Collections;
using Calsavia.ProjectLight.Puzzle;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Player
{
    /// <summary>
    /// Enables collision with trigger elements after a time and distributes
    /// sound from landing from landing spots.
    /// </summary>
    [RequireComponent(typeof(Collider), typeof(Rigidbody))]
    public class ThrowableRock : MonoBehaviour
    {
        [Header("Landing hit effect")]
        [SerializeField] private GameObject m_HitEffect;

        private Collider m_Collider;

        [Header("Landing sound intensity"), Range(0f, 200f)]
        [SerializeField] private float m_SoundIntensity = 20f;
        
        private void Start()
        {
            m_Collider = GetComponent<Collider>();
            // EnableCollision waits 0.05 s; until then the collider keeps whatever enabled state
            // the object was created with.
            StartCoroutine(EnableCollision(0.05f));
        }
        
        private IEnumerator EnableCollision(float time)
        {
            yield return new WaitForSeconds(time);
            m_Collider.enabled = true;
        }

        private void OnCollisionEnter(Collision col)
        {
            // Contact with the player or any Entity makes no sound and no effect.
            if(col.gameObject.GetComponent<PlayerController>()
                || col.gameObject.GetComponent<Entity>())
                return;

            EventManager.Instance.RockLandingSound(transform.position);
            // m_SoundIntensity (range 0–200, default 20) is the loudness passed to the puzzle
            // manager, with this rock as the source.
            PuzzleManager.CURRENT.PlaySound(m_SoundIntensity, gameObject);

            if(m_HitEffect)
            {
                Vector3 pos = col.contacts[0].point;
                Vector3 normal = col.contacts[0].normal;
                // The effect's own forward axis is rotated onto the first contact's surface
                // normal, so it faces out of the surface, and it is destroyed after 3 s.
                GameObject hit = Instantiate(m_HitEffect, pos, Quaternion.FromToRotation(m_HitEffect.transform.forward, normal));
                Destroy(hit, 3f);
            }
        }
    }
}
