using UnityEngine;

/// <summary>
/// Sits on "CamOrigin", the pivot that the main camera orbits. The mouse changes the three view
/// values (right drag turns, middle drag pans, the wheel zooms) and the view is set from them each
/// frame, so setting them, as Copy View does, moves the view.
/// </summary>
public class RotateScript : MonoBehaviour {
	
	public Vector3 rotness = new Vector3(0,0,0);	// the orbit's angles
	public Vector3 posness = new Vector3(0,0,0);	// the pivot's position
	public float distness = 4.0f;	// the camera's distance from the pivot; models are scaled to fit 1.2, so all of it shows
	
	void Update () {
		if(Input.GetKey("mouse 1")){
			rotness.x -= Input.GetAxis("Mouse Y") * 5f;
			rotness.y += Input.GetAxis("Mouse X") * 5f;
		}
		if(Input.GetKey("mouse 2")){
			posness = posness + transform.TransformDirection(new Vector3(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"), 0)) * 0.05f;
		}
		distness -= Input.GetAxis("Mouse ScrollWheel") * 2f;
		
		transform.localEulerAngles = rotness;
		transform.position = posness;
		foreach(Transform child in transform){
			child.localPosition = new Vector3(0, 0, -distness);
		}
	}
}
