using UnityEngine;

public class RandAnimator : MonoBehaviour {

	// Use this for initialization
	void Start () {

		// Random.Range with int arguments excludes the upper bound, so Blend is 0, 1, 2 or 3.
		GetComponent<Animator>().SetInteger("Blend", Random.Range(0, 4));
	
	}
}
