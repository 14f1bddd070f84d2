/*
 * Moves and spins its object along its own axes each frame at the set per-second speeds;
 * multiplying by Time.deltaTime keeps the motion independent of frame rate.
 */
using UnityEngine;
using FMODUnity;

public class ParticleMovement : MonoBehaviour
{
	public int MoveSpeedX;
	public int MoveSpeedY;
	public int MoveSpeedZ;
	public int RotationSpeedX;
	public int RotationSpeedY;
	public int RotationSpeedZ;

	void Update()
	{
		transform.Translate(MoveSpeedX * Time.deltaTime, MoveSpeedY * Time.deltaTime, MoveSpeedZ * Time.deltaTime);
		transform.Rotate(RotationSpeedX * Time.deltaTime, RotationSpeedY * Time.deltaTime, RotationSpeedZ * Time.deltaTime);
	}
}
