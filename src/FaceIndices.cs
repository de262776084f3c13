/// <summary>
/// Groups three integer indices, vi, vu and vn, as one value.
/// </summary>
public struct FaceIndices {
	public int vi;
	public int vu;
	public int vn;
}
