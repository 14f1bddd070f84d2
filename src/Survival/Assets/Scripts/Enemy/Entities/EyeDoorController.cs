/*
 * Controls an eye door that watches for the player. Each frame it checks whether the player is
 * within detection range and within the maximum angle of the object's negative X axis, sets the
 * animator flag, and turns the eye toward the player or toward an idle direction. A player in kill
 * range, while no additive load is running, starts a one-time charge-up and laser that report the
 * player's death. After PodiumActivate the eye turns toward the podium sphere instead and no
 * longer checks the player. Iris pulsing and the idle look direction run as coroutines that
 * restart themselves until CloseEye stops them.
 */
using UnityEngine;
using Calsavia.ProjectLight.Game;
using System.Collections;
using System.Collections.Generic;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Player;

namespace Calsavia.ProjectLight.Enemy.Entities {
    [RequireComponent(typeof(Animator))]
    public class EyeDoorController : MonoBehaviour {
		[Header("Should ranges be drawn in editor?")]
		[SerializeField]
		private bool m_Debug = false;

		private Animator m_Anim;
		private Transform m_PlayerTransform;
		private GameObject m_LaserBeam;
		private GameObject m_LaserHit;
		private GameObject m_ChargeUp;
		private Transform m_EyeTransform;
		private MeshRenderer m_EyeRenderer;
		/// <summary>
		/// RandomizeLookDirection changes this every 1 to 3 seconds; the eye turns toward it while
		/// the player is not seen.
		/// </summary>
		private Vector3 m_IdleLookDir = Vector3.zero;
		private bool m_PodiumActivated;
		private Transform m_PodiumSphereTransform;
		/// <summary>
		/// A one-shot guard, so the kill sequence starts at most once.
		/// </summary>
		private bool m_KilledPlayer;
		/// <summary>
		/// Cleared whenever the player is out of sight, so the pulse can play again the next time
		/// the player is seen.
		/// </summary>
		private bool m_PlayerEnteredDetectRange;

		[Header("Range variables")]
		[SerializeField]
		[Range(0f, 100f)]
		private float m_DetectRange = 30f;
		[SerializeField]
		[Range(0f, 100f)]
		private float m_KillRange = 20f;
		[SerializeField]
		[Range(0f, 180f)]
		private float m_MaxLookAngle = 60f;
		[Header("Kill player variables")]
		[SerializeField]
		[Range(0f, 10f)]
		private float m_BuildupWaitTime = 1f;
		[Header("Animator variables")]
		[SerializeField]
		private string m_ActiveName = "IsActive";
		[SerializeField]
		private string m_CloseName = "Close";

		/// <summary>
		/// Child objects are found by name; if one is missing, reading .gameObject from the null
		/// result throws. The effect objects start hidden.
		/// </summary>
		private void Awake() {
			m_Anim = GetComponent<Animator>();
			m_EyeTransform = transform.Find("EyeContainer");
			m_EyeRenderer = m_EyeTransform.GetComponentInChildren<MeshRenderer>();
			m_LaserBeam = m_EyeTransform.Find("LaserBeam2").gameObject;
			m_ChargeUp = m_EyeTransform.Find("LaserCharge").gameObject;
			m_ChargeUp.SetActive(false);
			m_LaserBeam.SetActive(false);
			m_LaserHit = transform.Find("LaserSphere").gameObject;
			m_LaserHit.SetActive(false);
		}

        private void Start() {
			m_PlayerTransform = Singleton<Toolbox>.Instance.m_Player.transform;
            StartCoroutine(RandomizeLookDirection());
            // The idle pulse loop: the iris grows to a random size up to 0.4 and shrinks back,
            // again and again, after a random wait of 1 to 4 seconds each time.
            StartCoroutine(ExpandEyeIris(0.4f, true, true, true, 1f, 4f));
            // Needs an EyeDoorPodium in the scene; without one, FindObjectOfType returns null and
            // reading SphereTransform throws.
            m_PodiumSphereTransform = FindObjectOfType<EyeDoorPodium>().SphereTransform;
        }

		private void OnDrawGizmos() {
			if (m_Debug) {
				HelperFunctions.DrawCircleSegment(transform, m_KillRange, 360f, Color.red, Time.deltaTime);
				HelperFunctions.DrawCircleSegment(transform, m_DetectRange, 360f, Color.green, Time.deltaTime);
			}
		}

		private void Update() {
			Vector3 playerDir = m_PlayerTransform.position - transform.position;
			// The angle is measured from the negative right axis, so local negative X is the
			// direction the eye faces.
			float angle = Vector3.Angle(-transform.right, playerDir);
			// Squared distances are compared; a detection range of 30 means a squared distance
			// under 900.
			bool inSight = ((playerDir.sqrMagnitude < m_DetectRange * m_DetectRange) && (angle < m_MaxLookAngle));
			m_Anim.SetBool(m_ActiveName, inSight);

			if (!m_PodiumActivated) {
                if (inSight && angle < m_MaxLookAngle) {
                    SlerpLookRotation(m_EyeTransform, m_PlayerTransform.position - m_EyeTransform.position, 5);
                    // Runs every frame while the player is seen, but the guard inside starts only
                    // one pulse each time the player enters sight.
                    OnEnterDetectRange();
                } else {
                    SlerpLookRotation(m_EyeTransform, m_IdleLookDir, 5);
                    m_PlayerEnteredDetectRange = false;
                }
                // Separate from inSight; with the default ranges of 20 and 30, the kill area lies
                // inside the detection area.
                if (playerDir.sqrMagnitude < m_KillRange * m_KillRange && angle < m_MaxLookAngle && !Singleton<Toolbox>.Instance.m_IsAdditiveLoading) {
                    OnEnterKillRange();
                }
            } else {
                SlerpLookRotation(m_EyeTransform, m_PodiumSphereTransform.position - m_EyeTransform.position, 5);
            }
		}

		/// <summary>
		/// Start building up laser and start killing the player, but only once.
		/// </summary>
		private void OnEnterKillRange() {
			if (!m_KilledPlayer) {
				m_KilledPlayer = true;
				StartCoroutine(KillPlayer(m_ChargeUp, m_BuildupWaitTime));
			}
		}

		/// <summary>
		/// Build up laser and kill the player, eye will disable.
		/// </summary>
		private IEnumerator KillPlayer(GameObject toToggle, float buildup) {
			// The charge effect is shown at the eye and destroyed once the buildup time ends, so
			// this sequence cannot be run a second time with the same object.
			toToggle.SetActive(true);
			toToggle.transform.position = m_EyeTransform.position;
			Destroy(toToggle, buildup);

            Singleton<EventManager>.Instance.EyeDoorShoot(m_EyeTransform.position);

			yield return new WaitForSeconds(buildup);
			m_LaserBeam.SetActive(true);
			m_LaserHit.SetActive(true);
			// The hit sphere is placed at the player's position at the moment the laser fires, not
			// where the player was during the charge.
			m_LaserHit.transform.position = Singleton<Toolbox>.Instance.m_Player.transform.position;

			GameStateController.INSTANCE.PlayerDeath(1);
		}

		/// <summary>
		/// Start issuing random pulsating until the player has entered kill or runs away.
		/// </summary>
		private void OnEnterDetectRange() {
			if (!m_PlayerEnteredDetectRange) {
				m_PlayerEnteredDetectRange = true;
				// A single pulse with no repeat and no initial wait, so the last two arguments
				// have no effect here.
				StartCoroutine(ExpandEyeIris(0.4f, false, false, false, 0.5f, 2f));
			}
		}

		private void SlerpLookRotation(Transform toRotate, Vector3 dir, float speed) {
			// Uses speed times deltaTime as the blend fraction each frame, which eases the
			// rotation toward the target; at 60 fps and speed 5, about 8% of the remaining angle
			// is covered per frame.
			toRotate.rotation = Quaternion.Slerp(toRotate.rotation, Quaternion.LookRotation(dir), speed * Time.deltaTime);
		}

		/// <summary>
		/// Reads the material's _Scale value, blends it to the goal over 0.3 s and back over 1.5 s.
		/// With randomValue, the goal is random between half of toValue and toValue, so 0.4 gives
		/// 0.2 to 0.4. Renderer.material gives this renderer its own material instance.
		/// </summary>
		private IEnumerator ExpandEyeIris(float toValue, bool randomValue = false, bool repeat = false, bool initialWait = false, float initialMinTime = 0.5f, float initialMaxTime = 2) {
            if (initialWait) {
                float waitTime = Random.Range(initialMinTime, initialMaxTime);
                yield return new WaitForSeconds(waitTime);
            }
            string propertyName = "_Scale";
			float startValue = m_EyeRenderer.material.GetFloat(propertyName);
			float goValue = toValue;
			if (randomValue) {
				goValue = Random.Range(toValue / 2f, toValue);
			}
			float time = 0.3f;
			float timer = 0.0f;
			while (timer < time) {
				timer += Time.deltaTime;
				// Mathf.Lerp clamps its fraction, so the last step, where timer may be past time,
				// lands exactly on the goal.
				m_EyeRenderer.material.SetFloat(propertyName, Mathf.Lerp(startValue, goValue, timer / time));
				yield return null;
			}
			time = 1.5f;
			timer = 0.0f;
			while (timer < time) {
				timer += Time.deltaTime;
				m_EyeRenderer.material.SetFloat(propertyName, Mathf.Lerp(goValue, startValue, timer / time));
				yield return null;
			}
			if (repeat) {
				// Repeating starts a new coroutine with the same arguments, including the initial
				// wait; StopAllCoroutines in CloseEye ends the chain.
				StartCoroutine(ExpandEyeIris(toValue, randomValue, repeat, initialWait, initialMinTime, initialMaxTime));
			}
		}

		private IEnumerator RandomizeLookDirection() {
			// Aims at a point 10 units along negative right and 2 units up from the door, moved by
			// up to 2 units at random, and stores it as a direction from the eye.
			m_IdleLookDir = transform.position - transform.right * 10f + Vector3.up *2f + UnityEngine.Random.insideUnitSphere *2f  - m_EyeTransform.position;
			float time = UnityEngine.Random.Range(1f, 3f);
			yield return new WaitForSeconds(time);
			StartCoroutine(RandomizeLookDirection());
		}

        //on activate of door from outside script
        public void PodiumActivate() {
            // From now on Update skips the detection and kill checks.
            m_PodiumActivated = true;
        }

        //on deactivate of door from outside script
        public void CloseEye() {
            // Also stops a pending KillPlayer if it is still in its buildup wait.
            StopAllCoroutines();
            m_Anim.SetTrigger(m_CloseName); 
            enabled = false;
        }

        public Transform EyeTransform { get { return m_EyeTransform; } }
    }
}
