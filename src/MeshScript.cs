/*
 * Holds hidden and selected flags and a texture index that starts at -1.
 */
using UnityEngine;

public class MeshScript : MonoBehaviour {
	
	public bool hidden = false;
	public bool selected = true;
	public int texIndex = -1;
	
}
