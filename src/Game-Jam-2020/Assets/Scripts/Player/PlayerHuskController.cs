using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Calsavia.ProjectLight.Puzzle;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Enemy.Entities;

namespace Calsavia.ProjectLight.Player
{
	[RequireComponent(typeof(PlayerAnimatorController), typeof(PlayerInputHandler), typeof(Collider))]
	public class PlayerHuskController : MonoBehaviour
	{
		[Header("Prefab variables")]
		[SerializeField] private GameObject m_SoulLinkPrefab = null; //Link between player and husks
		[SerializeField] private GameObject m_SoulSwapPrefab = null; //The beam that comes from the player when it swaps with a husk
		[SerializeField] private GameObject m_SoulswapReversePrefab = null; //The beam that comes from the husk when it swaps with the player
		[SerializeField] private GameObject m_HuskStopEffectPrefab = null; //The effect displayed when stopping a husk
		[Header("Renderer variables")]
		[SerializeField] private Renderer[] m_Renderers = null; //Renderes containing the material with dissolve for a nice swap effect

		[Header("Soullink Variables")]
		[SerializeField] private Transform m_AttachToTransform = null; //Where the souls originate from
		/// <summary>
		/// The code indexes these as 0 = selected and following, 1 = selected and staying, 2 =
		/// unselected and following, 3 = unselected and staying.
		/// </summary>
		[SerializeField] private Material[] m_Materials = null; //The materials for the visible link between player and husks [Selected, Unselected, Command, Action]

		[Header("Husk variables")]
		[SerializeField] [Range(0f, 10f)] private float m_MinHuskPossessDistance = 3f; //How close the player needs to be to target the husk
		[SerializeField] [Range(0f, 180f)] private float m_MinHuskPossessAngle = 60f; //The angle offset from the forward direction of the player to enable targeting
		[SerializeField] [Range(0f, 10f)] private float m_MinHuskCommandDistance = 3f; //How close the player needs to be to target the husk
		[SerializeField] [Range(0f, 180f)] private float m_MinHuskCommandAngle = 60f; //The angle offset from the forward direction of the player to enable targeting
		[Header("Only interact with selected husk?")]
		[SerializeField] private bool m_SelectInteract = false; //Only interact with selected husk
		[Header("Raycast variables")]
		[SerializeField] private LayerMask m_GroundMask = new LayerMask(); //What the player will consider ground
		[SerializeField] private LayerMask m_WallMask = new LayerMask(); //What the player will consider walls
		[Header("Husk interaction variables")]
		[SerializeField] [Range(0f, 3f)] private float m_PossessHuskWaitTime = 1.5f; //How long it should wait until the interaction with the husk is completed
		[SerializeField] [Range(0f, 3f)] private float m_CommandHuskWaitTime = 1f; //How long it should wait until the interaction with the husk is completed
		[SerializeField] [Range(0f, 3f)] private float m_SwapHuskWaitTime = 0.5f; //How long it should wait until the interaction with the husk is completed

		private List<Husk> m_PossessedHusks = new List<Husk>(); //All the husks directly controlled by the player
		private PlayerAnimatorController m_Anim = null; //Handler of the player animator
		private Collider m_Collider = null; //Own collider
		private PlayerSoulsController m_SoulController = null; //Own soul controller

		private Husk m_SelectedHusk = null; //The client selected husk
		private Husk m_TargetedHusk = null; //The best suited husk, wether possessed or not
		private Husk m_TargetedPossessHusk = null; //The husk that gets possessed at the end of possession

		private ParticleSystemRenderer[] m_LinkRenderers = null; //The array of renderers from the link prefabs
		private int m_CurrentHuskIndex = 0; //The index of the currently selected husk, used with the select husk selector

		private bool m_AdjustingPosition = false; //Determines wether the player adjusts position to husk
		private bool m_ChangingMaterial = false; //Determines if link changes material

		private GameObject[] m_SoulLinks = null; //An array containing nodes that gets individually positioned
		private GameObject[] m_SwapEffects = null; //The different goobjects that contains the beams that creates the swap effect
		private Renderer[] m_HuskStopEffects = null; //The different objects that contain the effect played when a husk gets stopped

		#region Unity Messages

		private void Awake()
		{
			m_Anim = GetComponent<PlayerAnimatorController>();
			m_SoulController = GetComponent<PlayerSoulsController>();
			m_Collider = GetComponent<Collider>();
		}

		private void Start()
		{
			//Start the effects and objects at off positions
			m_SoulLinks = new GameObject[3];
			m_LinkRenderers = new ParticleSystemRenderer[3];
			for (int i = 0; i < m_SoulLinks.Length; i++)
			{
				m_SoulLinks[i] = Instantiate(m_SoulLinkPrefab);
				// Nodes are parked far below the level so they do not flash at the origin on the
				// frame they are enabled.
				m_SoulLinks[i].transform.position = new Vector3(0f, -10000f, 0f);
				m_LinkRenderers[i] = m_SoulLinks[i].GetComponent<ParticleSystemRenderer>();
				m_SoulLinks[i].SetActive(false);
			}

			m_SwapEffects = new GameObject[2];
			m_SwapEffects[0] = Instantiate(m_SoulSwapPrefab);
			m_SwapEffects[1] = Instantiate(m_SoulswapReversePrefab);
			for (int i = 0; i < m_SwapEffects.Length; i++)
			{
				m_SwapEffects[i].transform.position = new Vector3(0f, -10000f, 0f);
				m_SwapEffects[i].SetActive(false);
			}

			m_HuskStopEffects = new Renderer[3];
			for (int i = 0; i < m_HuskStopEffects.Length; i++)
			{
				GameObject obj = Instantiate(m_HuskStopEffectPrefab);
				m_HuskStopEffects[i] = obj.GetComponent<Renderer>();
				obj.transform.position = new Vector3(0f, -10000f, 0f);
				obj.SetActive(false);
			}
		}

		private void Update()
		{
			//If game is paused, don't proccess the soul link
			if (Toolbox.Instance.GetPaused()) return;

			//This is where the visual link between husk and player happens
			SoulLinkUpdate();
		}

		#endregion

		#region Soullink

		/// <summary>
		/// Positions, rotates and scales the active link nodes
		/// </summary>
		private void SoulLinkUpdate()
		{
			if (m_SelectedHusk)
				if (m_SoulLinks.ToList().First(x => x.activeSelf))
				{
					for (int i = 0; i < m_SoulLinks.Length; i++)
					{
						// Link slot i belongs to the husk whose PossessedID is i. The soul links,
						// the stop effects and the soul controller's slots all share that index.
						Husk linked = m_PossessedHusks.FirstOrDefault(x => x.PossessedID == i);
						if (m_SoulLinks[i].activeSelf && linked)
						{
							Vector3 start = m_AttachToTransform.position;
							Vector3 end = linked.SoulLinkPosition;
							Vector3 direction = end - start;
							Vector3 pos = (direction / 2) + start;
							m_SoulLinks[i].transform.position = pos;

							m_SoulLinks[i].transform.rotation = Quaternion.LookRotation(direction);
							// LookRotation aims local Z along the line. This extra turn lays the
							// prefab's local Y axis along it, which is the axis scaled below.
							m_SoulLinks[i].transform.Rotate(new Vector3(-90, 0, 0));

							Vector3 scale = m_SoulLinks[i].transform.localScale;
							// The node sits at the midpoint and is stretched along the line. Ten
							// units apart gives scale.y = 1, and six units gives 0.6.
							scale.y = direction.magnitude / 10;
							m_SoulLinks[i].transform.localScale = scale;
						}
					}
				}
		}

		/// <summary>
		/// Set one of the active links to on
		/// </summary>
		public void BeamActive()
		{
			bool found = false;
			int index = -1;
			for (int i = 0; i < m_SoulLinks.Length; i++)
			{
				if (!m_SoulLinks[i].activeSelf)
				{
					found = true;
					index = i;
					break;
				}
			}

			if (found)
			{
				m_SoulLinks[index].SetActive(true);
				Transform trf = Toolbox.Instance.m_BaseSceneObject ? Toolbox.Instance.m_BaseSceneObject.transform : null;
				m_SoulLinks[index].transform.SetParent(trf);
				StartCoroutine(FadeInLink(index, 1f));
				// The husk chosen in Interact becomes the selected one whether or not a free link
				// node was found.
				m_SelectedHusk = m_TargetedPossessHusk;
				m_TargetedPossessHusk = null;
				return;
			}
			m_SelectedHusk = m_TargetedPossessHusk;
			m_TargetedPossessHusk = null;
		}

		/// <summary>
		/// Fade in the link on a specific index after a short wait
		/// </summary>
		/// <param name="index">The index of the desired link</param>
		/// <param name="time">The time the fade takes</param>
		private IEnumerator FadeInLink(int index, float time)
		{
			yield return new WaitForSeconds(0.5f);

			// While this is true, CanChangeSelected reports false and blocks switching the
			// selected husk.
			m_ChangingMaterial = true;
			float timer = 0f;
			string opacity = "_Opacity";
			// Renderer.material gives this renderer its own material instance. The link's
			// configured opacity is read as the fade target before being zeroed.
			float standardValue = m_LinkRenderers[index].material.GetFloat(opacity);
			m_LinkRenderers[index].material.SetFloat(opacity, 0);
			while (timer < time)
			{
				timer += Time.deltaTime;
				// Mathf.Lerp clamps t, so the last frame's overshoot of the timer still lands
				// exactly on the target.
				m_LinkRenderers[index].material.SetFloat(opacity, Mathf.Lerp(0, standardValue, timer / time));
				yield return null;
			}
			m_ChangingMaterial = false;
		}

		#endregion

		#region Husk control

		/// <summary>
		/// Releases all husks possible
		/// </summary>
		public void ReleaseAllHusks()
		{
			m_SoulController.FreeAllSouls();

			for (int i = 0; i < m_PossessedHusks.Count; i++)
				m_PossessedHusks[i].Release();

			m_SoulLinks.ToList().ForEach(x => x.SetActive(false));

			Transform trf = Toolbox.Instance.m_BaseSceneObject ? Toolbox.Instance.m_BaseSceneObject.transform : null;
			foreach (Renderer r in m_HuskStopEffects)
			{
				r.gameObject.transform.SetParent(trf);
				r.gameObject.SetActive(false);
			}

			m_SelectedHusk = null;
			// The list is cleared only after every husk has been released.
			m_PossessedHusks.Clear();
		}

		/// <summary>
		/// Releases the current selected husk
		/// </summary>
		public void ReleaseCurrentHusk()
		{
			if (m_SelectedHusk)
				ReleaseHusk(m_SelectedHusk);
		}

		/// <summary>
		/// Releases a specific husk
		/// </summary>
		/// <param name="husk">The husk to be released</param>
		/// <param name="removeFromList">Wether the husk should be removed from the possessed husks</param>
		public void ReleaseHusk(Husk husk, bool removeFromList = true)
		{
			if (m_PossessedHusks.Contains(husk) && husk.IsPossessed)
			{
				// PossessedID is used for its link, effect and soul slot before it is reset to -1
				// below, so this order must stay.
				m_SoulLinks[husk.PossessedID].SetActive(false);
				m_HuskStopEffects[husk.PossessedID].transform.SetParent(Toolbox.Instance.m_BaseSceneObject ? Toolbox.Instance.m_BaseSceneObject.transform : null);
				m_HuskStopEffects[husk.PossessedID].gameObject.SetActive(false);
				m_SoulController.FreeSoul(husk.PossessedID);
				husk.PossessedID = -1;
				husk.Release();

				// Pass false when the caller is iterating m_PossessedHusks itself and clears it
				// afterward.
				if (removeFromList)
					m_PossessedHusks.Remove(husk);

				print("Released husk: " + husk.name);

				if (husk == m_SelectedHusk)
					m_SelectedHusk = null;

				// Another possessed husk becomes selected. Range keeps the index valid after the
				// list shrinks.
				if (m_PossessedHusks.Count > 0)
					SelectHusk(1);
				else
				{
					m_SoulLinks.ToList().ForEach(x => x.SetActive(false));
				}
			}
			else
				Debug.LogWarning("At attempt to release an unpossessed husk was made at: " + husk.name);

		}

		/// <summary>
		/// Posses a specific husk
		/// </summary>
		/// <param name="husk">The husk to be possessed</param>
		private IEnumerator PossesHusk(Husk husk)
		{
			m_AdjustingPosition = true;

			EventManager.Instance.HuskPossess(transform.position);
			m_Anim.TriggerPosses();

			// The soul is reserved before the wait so that another possession cannot take the same
			// slot. If the husk is destroyed meanwhile, the slot is freed again.
			husk.PossessedID = m_SoulController.OccupyAvailableSoul(husk.transform);

			float time = m_PossessHuskWaitTime;
			float timer = 0f;
			while (timer < time)
			{
				timer += Time.deltaTime;
				if (husk)
				{
					Vector3 dir = husk.transform.position - transform.position;
					dir.y = 0;
					SlerpRotation(dir);
				}
				yield return null;
			}

			if (husk)
			{
				husk.Possess();

				// Existing links switch to their unselected look before the new husk joins the
				// list, so only the new husk gets the selected material.
				for (int i = 0; i < m_PossessedHusks.Count; i++)
				{
					ParticleSystemRenderer rend = m_SoulLinks[m_PossessedHusks[i].PossessedID].GetComponent<ParticleSystemRenderer>();
					ChangeLinkMaterial(rend, m_PossessedHusks[i].CurrentOrder.Equals(Husk.HuskOrder.FOLLOW) ? m_Materials[2] : m_Materials[3], 1);
				}

				m_PossessedHusks.Add(husk);
				// The newest husk becomes the current index so that selection cycling starts from
				// it.
				m_CurrentHuskIndex = m_PossessedHusks.Count - 1;

				ParticleSystemRenderer rendr = m_SoulLinks[husk.PossessedID].GetComponent<ParticleSystemRenderer>();
				ChangeLinkMaterial(rendr, m_Materials[0], 1);
			}
			else
			{
				Debug.LogError("Husk was lost during posses time!");
				m_SoulController.FreeSoul(husk.PossessedID);
			}

			m_AdjustingPosition = false;
		}

		/// <summary>
		/// Sets the husks direction towards forward or behind player
		/// </summary>
		/// <param name="newOrder">The new order of the husk</param>
		/// <param name="husk">The husk to be given the order</param>
		private IEnumerator OrderHusk(Husk.HuskOrder newOrder, Husk husk)
		{
			m_AdjustingPosition = true;

			bool following = (newOrder.Equals(Husk.HuskOrder.FOLLOW));

			// STAY takes effect at once. FOLLOW waits until the command time has passed, so the
			// husk starts following only after the turn and the animation.
			if (!following)
				husk.Order(newOrder);

			float time = m_CommandHuskWaitTime;
			float timer = 0f;

			switch (newOrder)
			{
				case Husk.HuskOrder.FOLLOW:
					EventManager.Instance.HuskCommandFollow(transform.position);
					m_Anim.TriggerFollow();
					// The stop effect fades out over the command time. It is then reparented and
					// disabled by DisableGameobject at the same moment.
					StartCoroutine(LerpMaterialFloatProperty(m_HuskStopEffects[husk.PossessedID].material, "_OpaClip", 1f, 0f, time));
					StartCoroutine(DisableGameobject(m_HuskStopEffects[husk.PossessedID].gameObject, Toolbox.Instance.m_BaseSceneObject ? Toolbox.Instance.m_BaseSceneObject.transform : null, time));
					break;

				case Husk.HuskOrder.STAY:
					EventManager.Instance.HuskCommandStop(transform.position);
					m_Anim.TriggerStop();
					m_HuskStopEffects[husk.PossessedID].gameObject.SetActive(true);
					m_HuskStopEffects[husk.PossessedID].transform.position = husk.transform.position;
					m_HuskStopEffects[husk.PossessedID].transform.SetParent(husk.transform);
					m_HuskStopEffects[husk.PossessedID].material.SetFloat("_OpaClip", 0f);
					// The stop effect fades in after a half-second delay. Its clip value is set to
					// 0 first so it does not show at full strength for that half second.
					StartCoroutine(LerpMaterialFloatProperty(m_HuskStopEffects[husk.PossessedID].material, "_OpaClip", 0f, 1f, time, 0.5f));
					break;
			}

			bool active = (husk == m_SelectedHusk);
			ParticleSystemRenderer rend = m_SoulLinks[husk.PossessedID].GetComponent<ParticleSystemRenderer>();
			if (following)
				if (active)
					ChangeLinkMaterial(rend, m_Materials[0], 1);
				else
					ChangeLinkMaterial(rend, m_Materials[2], 1);
			else
			{
				if (active)
					ChangeLinkMaterial(rend, m_Materials[1], 1);
				else
					ChangeLinkMaterial(rend, m_Materials[3], 1);
			}

			while (timer < time)
			{
				timer += Time.deltaTime;
				if (husk)
				{
					Vector3 dir = husk.transform.position - transform.position;
					dir.y = 0;
					SlerpRotation(dir);
				}
				yield return null;
			}

			// This is where the deferred FOLLOW order finally takes effect.
			if (following)
				husk.Order(newOrder);

			m_AdjustingPosition = false;
		}

		/// <summary>
		/// Swaps this gameobject position with a possessed husk
		/// </summary>
		private IEnumerator SwapHusk()
		{
			m_AdjustingPosition = true;

			float time = m_SwapHuskWaitTime;
			float timer = 0f;

			m_Anim.TriggerSwap();
			EventManager.Instance.HuskSwap(transform.position);

			Vector3 effectpos = m_AttachToTransform.position;
			Vector3 effectpos2 = m_SelectedHusk.SoulLinkPosition;
			Vector3 effectDir = effectpos2 - effectpos;

			foreach (GameObject obj in m_SwapEffects)
				obj.SetActive(true);

			m_SwapEffects[0].transform.position = effectpos;
			m_SwapEffects[0].transform.rotation = Quaternion.LookRotation(effectDir);
			m_SwapEffects[0].transform.Rotate(90, 0, 0);
			m_SwapEffects[0].transform.SetParent(m_AttachToTransform);

			m_SwapEffects[1].transform.position = effectpos2;
			m_SwapEffects[1].transform.rotation = Quaternion.LookRotation(-effectDir);
			m_SwapEffects[1].transform.Rotate(-90, 0, 0);
			m_SwapEffects[1].transform.SetParent(m_SelectedHusk.transform);

			foreach (GameObject obj in m_SwapEffects)
				StartCoroutine(DisableGameobject(obj, Toolbox.Instance.m_BaseSceneObject ? Toolbox.Instance.m_BaseSceneObject.transform : null, time + 0.5f));

			// Each link's current opacity is saved so that the second DissolvePlayer call can
			// restore it instead of a fixed value.
			float[] linkVals = new float[m_LinkRenderers.Length];
			for (int i = 0; i < linkVals.Length; i++)
				linkVals[i] = m_LinkRenderers[i].material.GetFloat("_Opacity");
			StartCoroutine(DissolvePlayer(time, linkVals, true));

			while (timer < time)
			{
				Vector3 dir = m_SelectedHusk.transform.position - transform.position;
				dir.y = 0;
				SlerpRotation(dir);
				timer += Time.deltaTime;
				yield return null;
			}
			// The husk's position is read before Swap(), so the player lands where the husk stood
			// when the wait ended.
			Vector3 huskpos = m_SelectedHusk.transform.position;
			m_SelectedHusk.Swap();
			transform.position = huskpos;

			// After the swap the two beam ends trade anchors: the player beam follows the husk and
			// the reverse beam follows the player.
			m_SwapEffects[0].transform.position = m_SelectedHusk.transform.position + Vector3.up;
			m_SwapEffects[0].transform.SetParent(m_SelectedHusk.transform);

			m_SwapEffects[1].transform.position = m_AttachToTransform.position;
			m_SwapEffects[1].transform.SetParent(m_AttachToTransform);

			float endWait = 1f;
			StartCoroutine(DissolvePlayer(endWait, linkVals, false));
			yield return new WaitForSeconds(endWait);

			m_AdjustingPosition = false;
		}

		#endregion

		#region Effects

		/// <summary>
		/// Disables a gameobject after a set time
		/// </summary>
		/// <param name="obj">The object to be disabled</param>
		/// <param name="newParent">The parent the object is moved to before it is disabled</param>
		/// <param name="time">The time before the GameObject is disabled</param>
		private IEnumerator DisableGameobject(GameObject obj, Transform newParent, float time)
		{
			yield return new WaitForSeconds(time);
			// With a null parent the object keeps its current parent.
			if (newParent)
				obj.transform.SetParent(newParent);
			obj.SetActive(false);
		}

		/// <summary>
		/// Dissovles the player model
		/// </summary>
		/// <param name="time">The time it takes to dissolve</param>
		/// <param name="toVal">The different values the link should progress towards (same length as possessed husks)</param>
		/// <param name="dissolve">Wether it's dissolving to invisible or to visible</param>
		private IEnumerator DissolvePlayer(float time, float[] toVal, bool dissolve)
		{
			string dissolveProp = "_DissolveLevel";
			string linkOp = "_Opacity";
			float timer = 0f;
			float to = dissolve ? 1 : 0;
			float from = dissolve ? 0 : 1;

			float[] linkTo = new float[toVal.Length];
			float[] linkFrom = new float[toVal.Length];
			for (int i = 0; i < toVal.Length; i++)
			{
				// Dissolving fades links from their saved value to 0, and reappearing goes from 0
				// back to it. toVal must be no longer than m_LinkRenderers.
				linkTo[i] = dissolve ? 0 : toVal[i];
				linkFrom[i] = dissolve ? toVal[i] : 0;
			}

			while (timer < time)
			{
				timer += Time.deltaTime;

				for (int i = 0; i < toVal.Length; i++)
				{
					m_LinkRenderers[i].material.SetFloat(linkOp, Mathf.Lerp(linkFrom[i], linkTo[i], timer / time));

				}

				foreach (Renderer r in m_Renderers)
				{
					// sharedMaterial changes the material asset itself, so every renderer using
					// that asset dissolves too.
					r.sharedMaterial.SetFloat(dissolveProp, Mathf.Lerp(from, to, timer / time));

				}


				yield return null;
			}
		}

		/// <summary>
		/// Lerps the entire material towards another on a renderer
		/// </summary>
		/// <param name="rend">The renderer to be affected</param>
		/// <param name="from">The source material</param>
		/// <param name="to">The target material</param>
		/// <param name="time">The time to complete the transition</param>
		private IEnumerator LerpMaterial(Renderer rend, Material from, Material to, float time)
		{
			m_ChangingMaterial = true;
			float timer = 0f;
			while (timer < time)
			{
				timer += Time.deltaTime;
				rend.material.Lerp(from, to, timer / time);
				yield return null;
			}
			m_ChangingMaterial = false;
		}

		/// <summary>
		/// Lerps a specific float property on a material
		/// </summary>
		/// <param name="mat">The material to be affected</param>
		/// <param name="name">The name of the propertT</param>
		/// <param name="from">The starting point</param>
		/// <param name="to">The end point</param>
		/// <param name="time">Time it takes</param>
		/// <param name="initialWait">Time to wait before starting</param>
		private IEnumerator LerpMaterialFloatProperty(Material mat, string name, float from, float to, float time, float initialWait = 0)
		{
			yield return new WaitForSeconds(initialWait);
			float timer = 0f;
			while (timer < time)
			{
				timer += Time.deltaTime;
				mat.SetFloat(name, Mathf.Lerp(from, to, timer / time));
				yield return null;
			}
		}

		/// <summary>
		/// Changes the material on one of the link renderers as a lerp
		/// </summary>
		/// <param name="rend">The renderer to be affected</param>
		/// <param name="to">The material to lerp to</param>
		/// <param name="time">The time to complete the lerp</param>
		private void ChangeLinkMaterial(Renderer rend, Material to, float time)
		{
			StartCoroutine(LerpMaterial(rend, rend.material, to, time));
		}

		/// <summary>
		/// Slerps the rotation towards a target
		/// </summary>
		/// <param name="direction">The direction to face</param>
		private void SlerpRotation(Vector3 direction)
		{
			// At 60 fps this closes about 8% of the remaining angle each frame. Callers zero dir.y
			// so the player only turns about the vertical axis.
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), 5 * Time.deltaTime);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// A modulation that handles negative values (and with non-positive upper bound, positive values)
		/// </summary>
		/// <param name="lower">The lower bound of the range (inclusive)</param>
		/// <param name="upper">The upper bound of the range (exclusive)</param>
		/// <returns>The range value of [lower, upper)</returns>
		private int Range(int i, int upper, int lower = 0)
		{
			// Wraps i into [lower, upper) even when i is negative, since C# % keeps the sign of i.
			// For example, Range(-1, 3) gives -1 % 3 = -1, then -1 + 3 = 2, and Range(4, 3) gives
			// 1. If upper equals lower this divides by zero, so callers must not pass an empty
			// range.
			int r = i % (upper - lower);
			return lower + (r < 0 ? r + (upper - lower) : r);
		}

		#endregion

		#region Accesses

		/// <summary>
		/// Gets wether the player is occupied adjusting position
		/// </summary>
		/// <returns>Wether the player is occupied adjusting position</returns>
		public bool IsActionActive()
		{
			return m_AdjustingPosition;
		}

		/// <summary>
		/// Returns wether player has a husk selected for command and positioning
		/// </summary>
		/// <returns>If player has a husk used for command and positioning</returns>
		public bool HasHusk()
		{
			// Uses Unity's object bool conversion, so a destroyed husk counts as none.
			return m_SelectedHusk;
		}

		/// <summary>
		/// Returns wether player can change selected husk
		/// </summary>
		/// <returns>Wether player can change selected husk</returns>
		public bool CanChangeSelected()
		{
			return !m_AdjustingPosition && !m_ChangingMaterial;
		}

		/// <summary>
		/// Swaps positions with the husk
		/// </summary>
		public void Swap()
		{
			StartCoroutine(SwapHusk());
		}

		/// <summary>
		/// Interacts with the most relevant husk
		/// </summary>
		public void Interact()
		{
			m_TargetedHusk = GetMostRelevantHusk();
			if (m_TargetedHusk)
			{
				// With select-interact on, targeting a possessed husk always toggles the selected
				// husk's order instead.
				if (m_SelectInteract && m_TargetedHusk.IsPossessed)
				{
					SelectInteract();
					return;
				}

				float minDist = m_TargetedHusk.IsPossessed ? m_MinHuskCommandDistance : m_MinHuskPossessDistance;
				float minAngle = m_TargetedHusk.IsPossessed ? m_MinHuskCommandAngle : m_MinHuskPossessAngle;

				Vector3 dir = m_TargetedHusk.transform.position - transform.position;
				float angle = Vector3.Angle(transform.forward, dir.normalized);
				// Squared lengths avoid a square root. A range of 3 compares against 9.
				if (dir.sqrMagnitude < minDist * minDist && angle < minAngle)
				{
					// The ray starts at the collider centre and must hit the husk before any wall
					// or ground. The husk's collider must be on one of these masks, or the ray
					// never reports it and the husk cannot be reached.
					if (Physics.Raycast(m_Collider.bounds.center, m_TargetedHusk.transform.position - m_Collider.bounds.center, out RaycastHit hit, minDist, m_WallMask | m_GroundMask, QueryTriggerInteraction.Ignore))
					{
						if (hit.transform.gameObject == m_TargetedHusk.gameObject)
						{
							if (m_TargetedHusk.IsPossessed)
							{
								bool following = m_TargetedHusk.CurrentOrder.Equals(Husk.HuskOrder.FOLLOW);
								StartCoroutine(OrderHusk(following ? Husk.HuskOrder.STAY : Husk.HuskOrder.FOLLOW, m_TargetedHusk));
							}
							else if (m_SoulController.HasSouls)
								StartCoroutine(PossesHusk(m_TargetedPossessHusk = m_TargetedHusk));
						}
						else if (m_SelectInteract && m_SelectedHusk)
							SelectInteract();
					}
					else if (m_SelectInteract && m_SelectedHusk)
						SelectInteract();
				}
				else if (m_SelectInteract && m_SelectedHusk)
					SelectInteract();
				else
					print("How is this even possible?");
			}
			else if (m_SelectInteract && m_SelectedHusk)
				SelectInteract();
		}
		/// <summary>
		/// Toggles the order of the selected husk
		/// </summary>
		private void SelectInteract()
		{
			bool following = m_SelectedHusk.CurrentOrder.Equals(Husk.HuskOrder.FOLLOW);
			StartCoroutine(OrderHusk(following ? Husk.HuskOrder.STAY : Husk.HuskOrder.FOLLOW, m_SelectedHusk));
		}

		/// <summary>
		/// Takes all husks in range and compares their angles towards the forward vector of the player
		/// The husk with the lowest angle and magnitude is the one returned as target
		/// </summary>
		/// <returns>Most relevant husk</returns>
		private Husk GetMostRelevantHusk()
		{
			Husk targetHusk = null;
			// This starts far away (squared length 3e8) so that any husk inside its range distance
			// beats it on the first comparison.
			Vector3 currentDirection = Vector3.one * 10000;

			List<Husk> searchHusks;
			// Once three husks are held, only those are searched, so with every slot full Interact
			// can only command a husk, never possess a new one.
			if (m_PossessedHusks.Count >= 3)
				searchHusks = m_PossessedHusks;
			else
				searchHusks = PuzzleManager.CURRENT.GetAllHusks().ToList();
			foreach (Husk husk in searchHusks)
			{
				float minDist = husk.IsPossessed ? m_MinHuskCommandDistance : m_MinHuskPossessDistance;
				float minAngle = husk.IsPossessed ? m_MinHuskCommandAngle : m_MinHuskPossessAngle;

				Vector3 dir = husk.transform.position - transform.position;
				// A husk replaces the current best only if it is both closer and at a smaller
				// angle from forward. A nearer husk at a wider angle is skipped.
				if (dir.sqrMagnitude < minDist * minDist && dir.sqrMagnitude < currentDirection.sqrMagnitude)
				{
					float angle = Vector3.Angle(transform.forward, dir.normalized);
					float tempAngle = targetHusk ? Vector3.Angle(transform.forward, currentDirection.normalized) : 180f;

					if (angle < minAngle && angle < tempAngle)
					{
						targetHusk = husk;
						currentDirection = dir;
					}
				}
			}
			return targetHusk;
		}

		/// <summary>
		/// Returns wether player has any possessed husks
		/// </summary>
		/// <returns>Wether player has one or more possessed husls</returns>
		public bool HasPossesedHusks()
		{
			return m_PossessedHusks.Count >= 1;
		}

		/// <summary>
		/// Selects a specific husk from the currently possessed husks
		/// </summary>
		/// <param name="delta">The chagne in index of the selected husk</param>
		public void SelectHusk(int delta)
		{
			//Back to unselected
			if (m_SelectedHusk)
				ChangeLinkMaterial(m_SoulLinks[m_SelectedHusk.PossessedID].GetComponent<ParticleSystemRenderer>(), m_SelectedHusk.CurrentOrder.Equals(Husk.HuskOrder.FOLLOW) ? m_Materials[2] : m_Materials[3], 1);

			// Stepping past either end wraps around. With three husks, index 2 plus delta 1 gives
			// 0. This needs at least one possessed husk, or Range divides by zero.
			m_CurrentHuskIndex = Range(m_CurrentHuskIndex + delta, m_PossessedHusks.Count);
			m_SelectedHusk = m_PossessedHusks[m_CurrentHuskIndex];

			//To Selected
			ChangeLinkMaterial(m_SoulLinks[m_SelectedHusk.PossessedID].GetComponent<ParticleSystemRenderer>(), m_SelectedHusk.CurrentOrder.Equals(Husk.HuskOrder.FOLLOW) ? m_Materials[0] : m_Materials[1], 1);
		}

		#endregion
	}
}
