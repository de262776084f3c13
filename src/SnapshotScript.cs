using UnityEngine;

/// <summary>
/// One projection layer, added by ModelTexture.AddSnapshot: the snapshot, its projection into the
/// texture, its masks, its culling settings and the view it was taken from.
/// </summary>
public class SnapshotScript : MonoBehaviour {
	
	public Vector2[] localuvs;		// 3D model -> UV space
	public Vector3[] uvspaceverts;
	
	public Stexture2D texComplete;		// composite up to and including this layer
	public Stexture2D projectedTexture;	// the snapshot projected through the UV layout
	
	public bool[] occlusionMask;
	public float[] depthTextureA;
	public bool[] backfaceMask;
	public float[] normalTexture;
	
	public Texture2D snapshotTexture;
	public Texture2D iconTex;
	
	public bool occlude;
	public bool cullBackfaces;
	public bool cullDepth;
	public float minDepth;
	public float maxDepth;
	public float depthFade;
	public bool cullNormals;
	public float minNormal;
	public float maxNormal;
	public float normalFade;
	public bool hidden = false;
	
	// the view the snapshot was taken from
	public Vector3 rotness;
	public Vector3 posness;
	public float distness;
	public bool ortho;
	public float fov;
	public float orthoSize;
}
