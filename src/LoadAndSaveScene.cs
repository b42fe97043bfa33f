/*
 * Save builds a CreatedObjectVO for each direct child from its collider outline, first vertex
 * colour and joints, then calls Serialize on it, and afterwards sets _saveFile to an empty string.
 * Load reads _saveFile as JSON, parses the "Shape" entry as pipe-separated "x,y" pairs and the
 * "Color" entry as four floats, and passes both to MeshBuilder.
 */
using UnityEngine;
using System.Collections.Generic;

using MiniJSON;

public class LoadAndSaveScene : MonoBehaviour {

    string _saveFile;
	
    public void Save()
    {
        foreach (Transform child in transform)
        {
            // Each direct child needs a PolygonCollider2D, and a MeshFilter whose mesh has at
            // least one vertex colour.
            CreatedObjectVO createdObject = new CreatedObjectVO
            {
                meshPoints = child.gameObject.GetComponent<PolygonCollider2D>().points,
                meshColor = child.gameObject.GetComponent<MeshFilter>().mesh.colors[0],
                hingeJoints = child.gameObject.GetComponents<HingeJoint2D>(),
                springJoints = child.gameObject.GetComponents<SpringJoint2D>(),
            };

            createdObject.Serialize();
        }
        _saveFile = "";
    }
    public void Load()
    {
        Dictionary<string, object> LoadedData = Json.Deserialize(_saveFile) as Dictionary<string, object>;
        if (LoadedData == null)
            return;

        string s = LoadedData["Shape"].ToString();
        // Example: "1,2|3.5,4|" splits into "1,2", "3.5,4" and an empty piece that is skipped,
        // giving (1,2) and (3.5,4).
        string[] pointArray = s.Split('|');
        List<Vector2> Points = new List<Vector2>();

        foreach (string p in pointArray)
        {
            if (p == null || p == string.Empty)
                continue;

            // A limit of 2 keeps any further commas inside the second piece.
            string[] point = p.Split(new char[] { ',' }, 2);
            Points.Add(new Vector2(float.Parse(point[0]), float.Parse(point[1])));
        }

        string[] c = LoadedData["Color"].ToString().Split(new char[] { ',' }, 4);
        Color col = new Color(float.Parse(c[0]), float.Parse(c[1]), float.Parse(c[2]), float.Parse(c[3]));

        MeshBuilder.Instance.BuildMesh2D(Points, null, col, true, false);
    }
}
