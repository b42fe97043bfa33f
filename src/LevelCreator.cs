using UnityEngine;
using System.Collections.Generic;

public class LevelCreator : MonoBehaviour {
	public enum DesignPlatform{
		Default,
		IPhone,
		IPadStandard,
		IPadRetina,
		AndroidTablet
	}

	private const int DEFAULT = 480;
	private const int IPHONE_RETINA = 640;
	private const int IPAD_STANDARD = 768;
	private const int IPAD_RETINA = 1536;
	private const int ANDROID_TABLET = 800;


	public DesignPlatform Platform;
	public int SelectedLevelToLoad;
	public bool LockPoints;
	public PhysicsMaterial2D PhysicsMaterial;
	public Color[] Colors;
	public Color SelectedColor;

	[SerializeField]
	public List<GravelAreaVO> GravelAreas;
	
	public List<Vector2> LevelPoint = new List<Vector2>();
	
	private GameObject _lastObj;
	private List<Vector2> _loopPoints;
	public int SafeHeight = DEFAULT;
	private int SegmentWidth = 1024;
	public int LevelStartHeight = 100;
	public int LevelEndHeight = 100;
	public string LevelName = "LevelName";
	
	
	public void AddToLevelPoint (Vector2 point)
	{
		LevelPoint.Add (point);
	}
	
	
	public void ChangeDesignPlatform ()
	{
		switch (Platform) {
		
		case DesignPlatform.IPhone:
			SafeHeight = IPHONE_RETINA;
			break;
		case DesignPlatform.IPadStandard:
			SafeHeight = IPAD_STANDARD;
			break;
		case DesignPlatform.IPadRetina:
			SafeHeight = IPAD_RETINA;
			break;
		case DesignPlatform.AndroidTablet:
			SafeHeight = ANDROID_TABLET;
			break;
		case DesignPlatform.Default:
			SafeHeight = DEFAULT;
			break;
		}
	}
	
	public void CreateMesh ()
	{
	
		if (!Application.isPlaying) {
		
			if (_lastObj != null) {
			
				DestroyImmediate (_lastObj);
			}else{
				for (int i = transform.childCount - 1; i >= 0; i--) {
					DestroyImmediate (transform.GetChild (i).gameObject);
				}
			}
		
			Vector3 corner = Camera.main.ScreenToWorldPoint (new Vector3 (SegmentWidth, SafeHeight));

			Vector2[] tempPoints = new Vector2[LevelPoint.Count];
			LevelPoint.CopyTo (tempPoints);
			List<Vector2> loopPoints = new List<Vector2> (tempPoints);
			loopPoints.Add (new Vector2 (corner.x, -corner.y));
			loopPoints.Add (new Vector2 (-corner.x, -corner.y));
			loopPoints.Add (loopPoints [0]);
			
			_loopPoints = loopPoints;
			MeshBuilder.Instance.BuildMesh2D (loopPoints, BuildShape, Color.grey, true, false);
		}
	}
	
	void BuildShape (Shape shape)
	{
		_lastObj = shape.BuiltGameObject;
	
		_lastObj.transform.parent = this.transform;
		
		
		Mesh destMesh = _lastObj.GetComponent<MeshFilter> ().sharedMesh;
	
		Vector3[] newVerts = new Vector3[destMesh.triangles.Length];
		Vector2[] newUVs = new Vector2[destMesh.triangles.Length];
    	Vector3[] newNormals = new Vector3[destMesh.triangles.Length];
		int[] newTriangles = new int[destMesh.triangles.Length];
		
		for (int i = 0; i < destMesh.triangles.Length; i++) {
			newVerts[i] = destMesh.vertices[destMesh.triangles[i]];
			if(i % 3 == 0 ){
				newVerts[i].z = 1f;
			}
			newUVs[i] = destMesh.uv[destMesh.triangles[i]];
			newNormals[i] = destMesh.normals[destMesh.triangles[i]];
			newTriangles[i] = i;
		}
		
		destMesh.vertices = newVerts;
		destMesh.uv = newUVs;
		destMesh.triangles = newTriangles;
		destMesh.normals = newNormals;

		if(Colors == null || Colors.Length < (destMesh.vertices.Length - 3)){
			Colors = RandomizeColors(destMesh);
		}else{
			Color[] whiteOutLine = new Color[destMesh.vertices.Length];
			System.Array.Copy (Colors, whiteOutLine, Mathf.Min (Colors.Length, whiteOutLine.Length));
			whiteOutLine[destMesh.vertices.Length - 1] = SelectedColor;
			whiteOutLine[destMesh.vertices.Length - 2] = SelectedColor;
			whiteOutLine[destMesh.vertices.Length - 3] = SelectedColor;
			whiteOutLine[destMesh.vertices.Length - 4] = SelectedColor;
			Colors = whiteOutLine;
		}

		destMesh.colors = Colors;
		
		_lastObj.GetComponent<MeshFilter> ().sharedMesh.RecalculateBounds ();
		
	
		_lastObj.AddComponent<MeshCollider> ();

	}
	
	public void DeleteMesh ()
	{
		DestroyImmediate (_lastObj);
		LevelPoint = new List<Vector2>();
		Colors = null;
	}
	
	public void SaveMesh ()
	{
		LevelChunkVO chunk = ScriptableObject.CreateInstance (typeof(LevelChunkVO)) as LevelChunkVO;
		chunk.LevelName = LevelName;
		chunk.PointData = _loopPoints;
		chunk.LevelColor = Colors;
		chunk.PhysicsMaterial = PhysicsMaterial;
		chunk.GravelAreas = GravelAreas;
#if UNITY_EDITOR
		UnityEditor.AssetDatabase.CreateAsset (chunk, "Assets/Resources/LevelFiles/" + LevelName + ".asset");
#endif
	}



	public void LoadMesh(string levelName){
		LevelChunkVO chunk = Resources.Load ("LevelFiles/" + levelName, typeof(LevelChunkVO)) as LevelChunkVO;
		LevelName = chunk.LevelName;
		// The saved outline ends with the two bottom corners and the first point again.
		LevelPoint = chunk.PointData.GetRange (0, chunk.PointData.Count - 3);
		Colors = chunk.LevelColor;
		PhysicsMaterial = chunk.PhysicsMaterial;
		GravelAreas = chunk.GravelAreas;
		CreateMesh ();
	}

	
	private Color[] RandomizeColors (Mesh mesh)
	{
		Color cBase = Utils.HexToColor("ec3764");
		Color cWhite = Utils.HexToColor("fa6fa8");
		Color cBlack = Utils.HexToColor("941d43");
		Color c = cBase;
		List<Color> cLibrary = new List<Color> ();
		for (int i = 0, len = mesh.vertices.Length; i < len; i++) {
			if (i % 3 == 0) {
			
				float x = Vector3.Distance (mesh.vertices [i], mesh.vertices [i + 1]);
				float y = Vector3.Distance (mesh.vertices [i + 1], mesh.vertices [i + 2]);
				float z = Vector3.Distance (mesh.vertices [i + 2], mesh.vertices [i]);
				float s = (x + y + z) / 2;
				float ar = s * (s - x) * (s - y) * (s - z);
				if(ar > 15f){
					c = Color.Lerp (c, cWhite, UnityEngine.Random.Range (0f, 0.8f) * (mesh.vertices [i].y / 5));
					c = Color.Lerp (c, cBlack, UnityEngine.Random.Range (0f, 0.8f) * ((mesh.vertices [i].y * -1 )/ 5));
					c = Color.Lerp (c, cBase, UnityEngine.Random.Range (0f, 0.3f));
				}
			}
			cLibrary.Add (c);
		}
		return cLibrary.ToArray ();
	}
}
