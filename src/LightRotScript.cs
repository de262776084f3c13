/*
 * Each physics step adds twice the vertical and horizontal input axes to the object's local pitch
 * and yaw.
 */
using UnityEngine;

public class LightRotScript : MonoBehaviour {

	Vector3 localRot;
	// Use this for initialization
	void Start () {
		localRot = transform.localEulerAngles;
	}
	
	void FixedUpdate () {
		localRot.x += Input.GetAxis("Vertical") * 2f;
		localRot.y += Input.GetAxis("Horizontal") * 2f;
		transform.localEulerAngles = localRot;
	}
}
