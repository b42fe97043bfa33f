/*
 * Builds three procedural child meshes: a gradient background with grid lines, a bottom bar and a
 * top bar. Every quad goes through DrawQuad, which appends to the shared verts, uvs, tris and
 * color lists and then writes all of them into the given mesh. The lists must therefore be
 * recreated before another mesh is started. The background is drawn once in Awake, while both bars
 * are rebuilt every Update so their heights follow the camera aspect. HideTopBar and ShowTopBar
 * move the top strip's object instead of rebuilding it.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class DrawingBackground : MonoBehaviour 
{
	#region Fields
	public bool renderTopBar = true;
	public bool renderBottomBar = true;

	public float topBarHeightEdges = 1.8f;
	public float topBarHeightCenter = 2.0f;
	public float bottomBarHeightEdges = 1.6f;
	public float bottomBarHeightCenter = 1.4f;
	public Material material;

	public Color topBarColor;
	public Color bottomBarColor;
	public string layer;

	private float _topBarHeightEdges;
	private float _topBarHeightCenter;
	
	private Mesh _background;
	private Mesh _topStrip;
	private Mesh _bottomStrip;

	private Camera _cam;
	private Vector3 _size;

	private List<Vector3> verts;
	private List<Vector2> uvs;
	private List<int> tris;
	private List<Color> color;
	

	private GameObject background;
	private GameObject topStrip;
	private GameObject bottomStrip;

	/// <summary>
	/// Starts at 10, but Awake turns it into the background depth; the bars are placed at its
	/// negative.
	/// </summary>
	private float _zPosition = 10f;
	private float _bottomBarHeightEdges = 1.6f;
	private float _bottomBarHeightCenter = 1.4f;
	#endregion

	private void Awake()
	{
		_cam = GameObject.Find ("MeshCamera").camera;

		_background = new Mesh ();
		background = new GameObject();
		background.name = "Background";
		background.transform.parent = transform;
		background.layer = LayerMask.NameToLayer(layer);
		background.AddComponent<MeshFilter>().mesh = _background;
		background.AddComponent<MeshRenderer>().material = material; 
		
		_topStrip = new Mesh ();
		topStrip = new GameObject();
		topStrip.name = "topStrip";
		topStrip.transform.parent = transform;
		topStrip.layer = LayerMask.NameToLayer(layer);
		topStrip.AddComponent<MeshFilter>().mesh = _topStrip;
		topStrip.AddComponent<MeshRenderer>().material = material; 

		_bottomStrip = new Mesh ();
		bottomStrip = new GameObject ();
		bottomStrip.name = "bottomStrip";
		bottomStrip.transform.parent = transform;
		bottomStrip.layer = LayerMask.NameToLayer(layer);
		bottomStrip.AddComponent<MeshFilter> ().mesh = _bottomStrip;
		bottomStrip.AddComponent<MeshRenderer> ().material = material;

		verts = new List<Vector3>();
		uvs = new List<Vector2>();
		tris = new List<int>();
		color = new List<Color>(); 

		// For example, a transform at z 0 gives 0 + 10 + 10 = 20.
		_zPosition = transform.position.z + _zPosition + 10;
		// Heights are scaled by the aspect relative to 4:3. At 16:9 (aspect about 1.778) the
		// factor is about 1.333, so an edge height of 1.6 becomes about 2.13.
		_bottomBarHeightEdges = bottomBarHeightEdges * (_cam.aspect/1.333f);
		_bottomBarHeightCenter = bottomBarHeightCenter * (_cam.aspect/1.333f);

		_topBarHeightEdges = topBarHeightEdges;
		_topBarHeightCenter = topBarHeightCenter;

		// The world point of the screen's top-right corner at the background depth; its x and y
		// are used as w and h, and quads span -w..w and -h..h.
		_size = _cam.ScreenToWorldPoint (new Vector3(_cam.pixelWidth, _cam.pixelHeight, _zPosition));
		
		DrawBackgroundQuad ();
		DrawGrid ();

		// New lists keep the bottom strip from also receiving the background and grid quads
		// already in the lists.
		verts = new List<Vector3>();
		uvs = new List<Vector2>();
		tris = new List<int>();
		color = new List<Color>(); 

		if(renderBottomBar)
		{
			DrawBottomBar();
		}

		verts = new List<Vector3>();
		uvs = new List<Vector2>();
		tris = new List<int>();
		color = new List<Color>(); 

		if(renderTopBar)
		{
			DrawTopBar ();
		}
	}

	/// <summary>
	/// Vertex colours follow DrawQuad's point order (bottom-left, bottom-right, top-left,
	/// top-right), giving a vertical gradient.
	/// </summary>
	private void DrawBackgroundQuad()
	{
		List<Vector3> tempVertices = new List<Vector3>();
		float w = _size.x;
		float h = _size.y;
		tempVertices.Add(new Vector3(-w, -h, _zPosition));
		tempVertices.Add(new Vector3(w, -h, _zPosition));
		tempVertices.Add(new Vector3(-w, h, _zPosition));
		tempVertices.Add(new Vector3(w, h, _zPosition));

		List<Color> vertColor = new List<Color>();
		vertColor.Add(new Color(0.53f, 0.24f, 0.33f));
		vertColor.Add(new Color(0.25f, 0.15f, 0.24f));
		vertColor.Add(new Color(0.18f, 0.15f, 0.25f));
		vertColor.Add(new Color(0.18f, 0.15f, 0.25f));

		DrawQuad (_background, tempVertices, vertColor);
	}

	/// <summary>
	/// Two solid quads meet at x 0, where the bar is the centre height, while the screen edges use
	/// the edge height; this gives a bent top edge. Two thin quads above that edge then fade from
	/// the bar colour to transparent.
	/// </summary>
	private void DrawBottomBar()
	{
		List<Vector3> tempVertices = new List<Vector3>();
		float w = _size.x;
		float h = _size.y;
		tempVertices.Add(new Vector3(-w, -h, -_zPosition));
		tempVertices.Add(new Vector3(0, -h, -_zPosition));
		tempVertices.Add(new Vector3(-w, -h + _bottomBarHeightEdges, -_zPosition));
		tempVertices.Add(new Vector3(0, -h + _bottomBarHeightCenter, -_zPosition));

		List<Color> vertColor = new List<Color>();
		Color col = bottomBarColor;
		vertColor.Add(col);
		vertColor.Add(col);
		vertColor.Add(col);
		vertColor.Add(col);

		DrawQuad (_bottomStrip, tempVertices, vertColor);

		tempVertices = new List<Vector3>();
		tempVertices.Add(new Vector3(0, -h, -_zPosition));
		tempVertices.Add(new Vector3(w, -h, -_zPosition));
		tempVertices.Add(new Vector3(0, -h + _bottomBarHeightCenter, -_zPosition));
		tempVertices.Add(new Vector3(w, -h + _bottomBarHeightEdges, -_zPosition));
		
		DrawQuad (_bottomStrip, tempVertices, vertColor);

		tempVertices = new List<Vector3>();
		tempVertices.Add(new Vector3(-w, -h + _bottomBarHeightEdges, -_zPosition));
		tempVertices.Add(new Vector3(0, -h + _bottomBarHeightCenter, -_zPosition));
		// The fade band is 1% of the height; for example, an edge height of 1.6 gives a band 0.016
		// deep.
		tempVertices.Add(new Vector3(-w, -h + _bottomBarHeightEdges * 1.01f, -_zPosition));
		tempVertices.Add(new Vector3(0, -h + _bottomBarHeightCenter * 1.01f, -_zPosition));

		vertColor = new List<Color>();
		Color col2 = col;
		col2.a = 0f;

		vertColor.Add(col);
		vertColor.Add(col);
		vertColor.Add(col2);
		vertColor.Add(col2);

		DrawQuad (_bottomStrip, tempVertices, vertColor);

		tempVertices = new List<Vector3>();
		tempVertices.Add(new Vector3(w, -h + _bottomBarHeightEdges, -_zPosition));
		tempVertices.Add(new Vector3(0, -h + _bottomBarHeightCenter, -_zPosition));
		tempVertices.Add(new Vector3(w, -h + _bottomBarHeightEdges * 1.01f, -_zPosition));
		tempVertices.Add(new Vector3(0, -h + _bottomBarHeightCenter * 1.01f, -_zPosition));
		
		DrawQuad (_bottomStrip, tempVertices, vertColor);
	}

	/// <summary>
	/// Mirrors DrawBottomBar, measuring the heights downward from h.
	/// </summary>
	private void DrawTopBar()
	{
		List<Vector3> tempVertices = new List<Vector3>();
		float w = _size.x;
		float h = _size.y;
		tempVertices.Add(new Vector3(-w, h, -_zPosition));
		tempVertices.Add(new Vector3(0, h, -_zPosition));
		tempVertices.Add(new Vector3(-w, h - _topBarHeightEdges, -_zPosition));
		tempVertices.Add(new Vector3(0, h - _topBarHeightCenter, -_zPosition));


		List<Color> vertColor = new List<Color>();
		Color col = topBarColor;
		vertColor.Add(col);
		vertColor.Add(col);
		vertColor.Add(col);
		vertColor.Add(col);

		DrawQuad (_topStrip, tempVertices, vertColor);

		tempVertices = new List<Vector3>();
		tempVertices.Add(new Vector3(0, h, -_zPosition));
		tempVertices.Add(new Vector3(w, h, -_zPosition));
		tempVertices.Add(new Vector3(0, h - _topBarHeightCenter, -_zPosition));
		tempVertices.Add(new Vector3(w, h - _topBarHeightEdges, -_zPosition));
		
		DrawQuad (_topStrip, tempVertices, vertColor);

		tempVertices = new List<Vector3>();
		tempVertices.Add(new Vector3(-w, h - _topBarHeightEdges, -_zPosition));
		tempVertices.Add(new Vector3(0, h - _topBarHeightCenter, -_zPosition));
		tempVertices.Add(new Vector3(-w, h - _topBarHeightEdges * 1.01f, -_zPosition));
		tempVertices.Add(new Vector3(0, h - _topBarHeightCenter * 1.01f, -_zPosition));

		vertColor = new List<Color>();
		Color col2 = col;
		col2.a = 0f;

		vertColor.Add(col);
		vertColor.Add(col);
		vertColor.Add(col2);
		vertColor.Add(col2);

		DrawQuad (_topStrip, tempVertices, vertColor);

		tempVertices = new List<Vector3>();
		tempVertices.Add(new Vector3(0, h - _topBarHeightCenter, -_zPosition));
		tempVertices.Add(new Vector3(w, h - _topBarHeightEdges, -_zPosition));
		tempVertices.Add(new Vector3(0, h - _topBarHeightCenter * 1.01f, -_zPosition));
		tempVertices.Add(new Vector3(w, h - _topBarHeightEdges * 1.01f, -_zPosition));
		
		DrawQuad (_topStrip, tempVertices, vertColor);
	}

	/// <summary>
	/// Unlike Awake, the top bar heights are aspect-scaled here too. Each strip is cleared and its
	/// lists are recreated before redrawing, so each frame's mesh holds only that frame's quads.
	/// </summary>
	private void Update()
	{
		_bottomBarHeightEdges = bottomBarHeightEdges * (_cam.aspect/1.333f);
		_bottomBarHeightCenter = bottomBarHeightCenter * (_cam.aspect/1.333f);

		_topBarHeightEdges = topBarHeightEdges * (_cam.aspect/1.333f);
		_topBarHeightCenter = topBarHeightCenter * (_cam.aspect/1.333f);


		verts = new List<Vector3>();
		uvs = new List<Vector2>();
		tris = new List<int>();
		color = new List<Color>(); 

		_bottomStrip.Clear();
		if(renderBottomBar)
		{
			DrawBottomBar();
		}

		verts = new List<Vector3>();
		uvs = new List<Vector2>();
		tris = new List<int>();
		color = new List<Color>(); 
		_topStrip.Clear();
		if(renderTopBar)
		{
			DrawTopBar ();
		}
	}

	/// <summary>
	/// Sets an absolute position of the scaled centre height above the origin, either directly or
	/// with a 0.3 s ease-out tween; ShowTopBar moves the strip back to zero.
	/// </summary>
	public void HideTopBar(bool animate)
	{
		if(animate)
		{
			HOTween.To (topStrip.transform, 0.3f, new TweenParms ().Prop ("position", Vector3.zero + (Vector3.up * topBarHeightCenter * (_cam.aspect/1.333f))).Ease (EaseType.EaseOutCubic));
		}
		else
		{
			topStrip.transform.position = Vector3.zero + (Vector3.up * topBarHeightCenter * (_cam.aspect/1.333f));
		}
	}

	public void ShowTopBar(bool animate)
	{
		if(animate)
		{
			HOTween.To (topStrip.transform, 0.3f, new TweenParms ().Prop ("position", Vector3.zero).Ease (EaseType.EaseOutCubic));
		}
		else
		{
			topStrip.transform.position = Vector3.zero;
		}
	}

	/// <summary>
	/// Lays thin quads, 0.1 wide, over the background mesh, appending to the quads the background
	/// quad already added.
	/// </summary>
	private void DrawGrid()
	{
		float w = _size.x;
		float h = _size.y;
		float size = 0.1f;

		List<Color> vertColor = new List<Color>();
		vertColor.Add(new Color(0.58f, 0.25f, 0.34f));
		vertColor.Add(new Color(0.58f, 0.25f, 0.34f));
		vertColor.Add(new Color(0.2f, 0.17f, 0.27f));
		vertColor.Add(new Color(0.2f, 0.17f, 0.27f));

		// Lines from top to bottom
		int numberOfGridLines = 30;
		for (int i=0; i<numberOfGridLines; i++)
		{
			List<Vector3> tempVertices = new List<Vector3>();
			float dimension = -(w + size/2f)	 + (i * ((2*w) / (float)numberOfGridLines));
			
			tempVertices.Add(new Vector3(dimension, -h, _zPosition));
			tempVertices.Add(new Vector3(dimension + size, -h, _zPosition));
			tempVertices.Add(new Vector3(dimension, h, _zPosition));
			tempVertices.Add(new Vector3(dimension + size, h, _zPosition));
			
			DrawQuad (_background, tempVertices, vertColor);
		}

		// Lines from left to right, shaded from top colour to bottom colour
		int numberOfColorLines = Mathf.RoundToInt(h / (w/numberOfGridLines));
		for (int i=0; i<numberOfColorLines; i++)
		{
			List<Color> vertexColor = new List<Color>();
			Color col = Color.Lerp(new Color(0.58f, 0.25f, 0.34f), new Color(0.2f, 0.17f, 0.27f), i/(float)numberOfColorLines);
			vertexColor.Add(col);
			vertexColor.Add(col);
			vertexColor.Add(col);
			vertexColor.Add(col);

			List<Vector3> tempVertices = new List<Vector3>();			
			float dimension = -h + (i * ((2*w) / (float)numberOfGridLines));
			
			tempVertices.Add(new Vector3(-w, dimension, _zPosition));
			tempVertices.Add(new Vector3(-w, dimension + size, _zPosition));
			tempVertices.Add(new Vector3(w, dimension, _zPosition));
			tempVertices.Add(new Vector3(w, dimension + size, _zPosition));
			
			DrawQuad (_background, tempVertices, vertexColor);
		}
	}

	/// <summary>
	/// The base index i is the vertex count before appending, so both triangles, (i, i+1, i+2) and
	/// (i+1, i+3, i+2), point at the four new vertices. This expects points and vertColor to each
	/// hold at least four entries, ordered bottom-left, bottom-right, top-left, top-right.
	/// </summary>
	private void DrawQuad(Mesh mesh, List<Vector3> points, List<Color> vertColor)
	{
		int i = verts.Count;
		
		verts.Add(points[0]);
		verts.Add(points[1]);
		verts.Add(points[2]);
		verts.Add(points[3]);

		uvs.Add(new Vector2(1, 0));
		uvs.Add(new Vector2(0, 1));
		uvs.Add(new Vector2(1, 1));
		uvs.Add(new Vector2(0, 0));

		tris.Add(i); 
		tris.Add(i + 1); 
		tris.Add(i + 2);
		
		tris.Add(i + 1);
		tris.Add(i + 3);
		tris.Add(i + 2);

		color.Add(vertColor[0]);
		color.Add(vertColor[1]);
		color.Add(vertColor[2]);
		color.Add(vertColor[3]);
		
		// Vertices are assigned before triangles, so every triangle index already has a vertex
		// when the triangles are set.
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.colors = color.ToArray();
	}
}
