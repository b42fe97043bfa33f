/*
 * Combines several meshes into one mesh drawn by a SkinnedMeshRenderer that is added to this
 * object. It uses the MeshFilters assigned in the inspector or, when none are assigned, every
 * MeshFilter under this object. Each source transform becomes a bone, so each piece keeps
 * following its original object. Start first totals the vertex, normal, index, UV and colour
 * counts to size the combined arrays. It then copies each source mesh in turn and hides the source
 * MeshRenderers.
 */
using UnityEngine;

public class MeshMerger : MonoBehaviour {
    public MeshFilter[]		meshFilters;
	public Material			material;	
	
    void Start()
    {
        // An empty array means "gather automatically"; GetComponentsInChildren also returns a
        // MeshFilter on this object itself.
        if (meshFilters.Length == 0)
        {
            Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
            meshFilters = new MeshFilter[filters.Length];
            int i = 0;
            foreach (Component filter in filters)
            {
                meshFilters[i] = (MeshFilter)filter;
                i++;
            }
        }

        int numVerts = 0;
        int numNormals = 0;
        int numTriangles = 0;
        int numUVs = 0;
        int numColors = 0;
        foreach (MeshFilter meshFilter in meshFilters)
        {
            numVerts += meshFilter.mesh.vertices.Length;
            numNormals += meshFilter.mesh.normals.Length;
            numTriangles += meshFilter.mesh.triangles.Length;
            numUVs += meshFilter.mesh.uv.Length;
            numColors += meshFilter.mesh.colors.Length;

			// With no material assigned, the first source renderer's material is used for the
			// whole merged mesh, and the null check stops later meshes from replacing it.
			if (material == null)
				material = meshFilter.gameObject.renderer.material;
        }

		Vector3[] vertices = new Vector3[numVerts];
		Vector3[] normals = new Vector3[numNormals];
		Color[] colors = new Color[numVerts];
		Transform[] transforms = new Transform[meshFilters.Length];
		Matrix4x4[] bindPoses = new Matrix4x4[meshFilters.Length];

		// One bone weight per combined vertex, filled in the copy loop below.
		BoneWeight[] weights = new BoneWeight[vertices.Length];
		int[] tris = new int[numTriangles];
		Vector2[] uvs = new Vector2[numUVs];

		int VertexIndex = 0;
		int NormalIndex = 0;
		int TriangleIndex = 0;
		int UVIndex = 0;
		int meshIndex = 0;
		int currentColor = 0;

        foreach (MeshFilter filter in meshFilters)
        {
            foreach (int tri in filter.mesh.triangles)
            {
                // Indices are local to each source mesh, so they are shifted by the vertices
                // already copied; if the first mesh had 24 vertices, index 0 of the second becomes
                // 24. This has to run before the vertex loop advances VertexIndex.
                tris[TriangleIndex] = tri + VertexIndex;
                TriangleIndex++;
            }

            transforms[meshIndex] = filter.transform;
            // Vertices are copied in their local space with identity bind poses, so each bone's
            // live transform places its piece where the source object is.
            bindPoses[meshIndex] = Matrix4x4.identity;

            // Colours go with this mesh's vertices, also when an earlier mesh had none.
            currentColor = VertexIndex;
            foreach (Vector3 vert in filter.mesh.vertices)
            {
                // Every vertex is weighted entirely to the bone of its own source mesh.
                weights[VertexIndex].weight0 = 1;
                weights[VertexIndex].boneIndex0 = meshIndex;

                vertices[VertexIndex] = vert;
                VertexIndex++;
            }

            foreach (Vector3 normal in filter.mesh.normals)
            {
                normals[NormalIndex] = normal;
                NormalIndex++;
            }

            foreach (Vector2 uv in filter.mesh.uv)
            {
                uvs[UVIndex] = uv;
                UVIndex++;
            }
            foreach (Color32 c in filter.mesh.colors)
            {
                colors[currentColor] = c;
                currentColor ++;
            }

            meshIndex++;

            // Source renderers are disabled rather than destroyed, so the originals stay in the
            // scene and only the merged mesh draws.
            MeshRenderer tempRenderer = filter.gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
            if (tempRenderer)
                tempRenderer.enabled = false;
        }   

		//Create a new mesh         
		Mesh newMesh = new Mesh();

		//Name the new mesh         
		newMesh.name = this.gameObject.name;

		//Assign the new mesh to the new arrays         
		newMesh.vertices = vertices;
		newMesh.normals = normals;
		newMesh.boneWeights = weights;
		newMesh.uv = uvs;
		newMesh.triangles = tris;
		newMesh.bindposes = bindPoses;		
		newMesh.colors = colors;

		//Create a new skinned mesh renderer         
		SkinnedMeshRenderer renderer = this.gameObject.AddComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;

		//Asign the new mesh         
		renderer.sharedMesh = newMesh;

		//Assign the bones to the new mesh         
		renderer.bones = transforms;

		// Applies the chosen material to the renderer added above.
		this.renderer.material = material;
    }
}
