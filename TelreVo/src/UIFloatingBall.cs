/*
 * Bobs the object up and down around its starting local position on a sine wave and tilts it about
 * z in step, so the tilt peaks when the height does.
 */
using UnityEngine;

public class UIFloatingBall : MonoBehaviour {	
	
	private float startRotate;
	private Vector3 startPos = Vector3.zero;
	
	public float magnitude = 10f;
	public float frequency = 1.0f;
	public float offset = 1.0f;
	
	private float maxRotation = 5f;
	
	// Use this for initialization
	void Start () {
		startPos = transform.localPosition;
		startRotate = transform.localRotation.eulerAngles.z;	
	}
	
	// Update is called once per frame
	void Update () {
	 	Vector3 pos = startPos;
		// Sine in -1..1 with one full cycle every 1/frequency seconds, and offset acting as a
		// phase in cycles.
		float rotateMagnitude = Mathf.Sin((Time.timeSinceLevelLoad*frequency + offset) * Mathf.PI * 2.0f);
		pos.y +=  rotateMagnitude * magnitude;
		
		transform.localPosition = pos;
		transform.localRotation = Quaternion.Euler(0.0f, 0.0f, startRotate + rotateMagnitude * maxRotation );
	}
}
