/*
 * Sets portrait at wake when the camera's aspect is below one.
 */
using UnityEngine;

public class MPStageSelectPlanets : MonoBehaviour {
	public Camera cam;
	public AnimationCurve cameraCurve;

	public Transform bg;

	public bool portrait;

	void Awake() {
		portrait = cam.aspect < 1f;
	}
}
