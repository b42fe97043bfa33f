/*
 * Stateless helpers used by the views: hex colour parsing, recursive layer changes, mapping a
 * player to an icon sprite name, building a ribbon mesh for glowing lines, SHA-256 hex digests, a
 * rendering capability check, and reading the first item of a boxed list. None of them calls
 * another, so each can be used on its own.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Reads the first six characters as RR, GG and BB pairs and ignores anything after them, so a
    /// leading '#' must be stripped first; alpha is always 255. "FF8000" gives (255,128,0,255); a
    /// shorter string throws from Substring and a non-hex pair throws from byte.Parse.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }

    /// <summary>
    /// Sets the layer on t and, by recursion, on every descendant, so a whole hierarchy moves at
    /// once.
    /// </summary>
    public static void ChangeLayer(Transform t, int layer )
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t)
        {
            child.gameObject.layer = layer;
            ChangeLayer(child, layer);
        }
    }

	/// <summary>
	/// IDs without "Surface" are mobile players and keep the given iconID, giving
	/// "vt_playerSymbol_mobile_" plus iconID. Surface IDs ignore iconID: the number after the
	/// prefix is wrapped into 1..5, so "PlayerSurface7" gives 2 and "vt_playerSymbol_2".
	/// </summary>
	public static string GetIconIDForPlayer (string playerID, string iconID) 
	{
        bool playerIsMobile = !playerID.Contains("Surface");
        if (!playerIsMobile)
        {
            //Get ID number
            string id = playerID.Replace("PlayerSurface", string.Empty);
            id = id.Replace("playerSurface", string.Empty);
            // Throws if what remains after removing the prefix is not an integer.
            int thisID = Convert.ToInt32(id);
            const int numMaterials = 5;
            int i = 0;

            //Loop round until correct cap ID has been reached.
            int materialID = thisID;
            //Player IDs start off: player1 etc. Materials are 1-5 so clamp player IDs to the correct values.
            thisID = 0;
            // Counts up one step per unit of the ID, wrapping 5 back to 1; an ID of 0 or less
            // leaves thisID at 0, which the clamp then raises to 1.
            for (i = 0; i < materialID; i++)
            {
                thisID++;
                if (thisID > numMaterials)
                    thisID = 1;
            }
            
            //Make sure it's in bounds
            thisID = Mathf.Clamp(thisID, 1, numMaterials);

            iconID = thisID.ToString();
        }

        string symbol = playerIsMobile ? "_mobile_" : "_";
        return "vt_playerSymbol" + symbol + iconID;
	}

    /// <summary>
    /// Rebuilds mesh as a ribbon strip along points. Each point gives two vertices: an even one
    /// offsetTop along a sideways direction (top edge) and an odd one offsetBottom against it
    /// (bottom edge). With glow, one edge is made transparent so the strip fades across its width,
    /// and glowTop picks which edge. loop closes the strip, trail widens it along its length and
    /// fades its tail, and endCaps collapses the end vertices.
    /// </summary>
    public static void BuildLineMesh(List<Vector3> points, Color color, Mesh mesh, float offsetTop, float offsetBottom, bool glow, bool glowTop, bool loop = false, bool trail = false, bool endCaps = false)
    {
        mesh.Clear();

        Vector3 inPlaneDirection = Vector3.up;

        int finalPointCount = points.Count * 2;
        Vector3[] vertices = new Vector3[finalPointCount];
        Color[] colors = new Color[finalPointCount];

        int pointIndex = 0;
        for (int i = 0; i < finalPointCount; i += 2)
        {
            Vector3 point = points[pointIndex];
            Vector3 sideways = Vector3.up;

            if (i > 0)
            {
                // The cross product with the previous point is perpendicular to both position
                // vectors. When they are parallel the result is zero, so the last valid direction
                // is reused.
                sideways = Vector3.Cross(point, points[pointIndex - 1]);
                sideways.Normalize();

                if (sideways == Vector3.zero)
                    sideways = inPlaneDirection;
                else
                    inPlaneDirection = sideways;
            }
            else if (points.Count > 1)
            {
                // The first point looks ahead with swapped operands, giving the same direction
                // point 1 will compute; a single point keeps Vector3.up.
                sideways = Vector3.Cross(points[1], point);
                sideways.Normalize();
            }

            float finalOffsetTop = offsetTop;
            float finalOffsetBottom = offsetBottom;

            if (trail)
            {
                // The scale is the vertex index over the point count, so the width grows from 0 at
                // the first point toward twice the offsets at the last; with 10 points, point 5 (i
                // = 10) gets exactly the given offsets.
                finalOffsetTop *= ((float)i / (float)points.Count);
                finalOffsetBottom *= ((float)i / (float)points.Count);
            }

            vertices[i] = point + (sideways * finalOffsetTop);
            vertices[i + 1] = point - (sideways * finalOffsetBottom);

            pointIndex ++;
        }

        if (loop)
        {
            // The two last vertices need to equal the two first to make the loop complete
            vertices[finalPointCount - 1] = vertices[1];
            vertices[finalPointCount - 2] = vertices[0];
        }
        else
        {
            if (endCaps)
            {
                // If we use end caps, then the first two vertices and last two need to all be in the same position

				if(!glow)
				{
	                // Each end pair collapses to one position: the odd (bottom) vertex when
	                // glowTop, else the even (top) vertex.
	                vertices[0] = (glowTop) ? vertices[1] : vertices[0];
	                vertices[1] = vertices[0];

	                vertices[finalPointCount - 2] = (glowTop) ? vertices[finalPointCount - 1] : vertices[finalPointCount - 2];
	                vertices[finalPointCount - 1] = vertices[finalPointCount - 2];
				}
				else
				{
	                vertices[0] = (glowTop) ? vertices[1] : vertices[0];
	                vertices[1] = vertices[0];
					
					// The second pair from each end is collapsed as well; the length check
					// excludes a single-point line, where indices 2 and 3 do not exist.
					if(vertices.Length > 2)
					{
						vertices[2] = (glowTop) ? vertices[3] : vertices[2];
		                vertices[3] = vertices[2];

		                vertices[finalPointCount - 2] = (glowTop) ? vertices[finalPointCount - 1] : vertices[finalPointCount - 2];
		                vertices[finalPointCount - 1] = vertices[finalPointCount - 2];


						vertices[finalPointCount - 4] = (glowTop) ? vertices[finalPointCount - 3] : vertices[finalPointCount - 4];
		                vertices[finalPointCount - 3] = vertices[finalPointCount - 4];

					}
				}

            }
            else
            {
                // Overlap first vertices with the actual points
                if (points.Count > 2)
                {
                    // Only for more than two points: each end pair merges to one point between its
                    // vertices, 65% of the way from top to bottom when glowTop or 35% otherwise.
                    if (glowTop)
                    {
                        vertices[0] = Vector3.Lerp(vertices[0], vertices[1], (glowTop) ? 0.65f : 0.35f);
                        vertices[1] = vertices[0];

                        vertices[finalPointCount - 2] = Vector3.Lerp(vertices[finalPointCount - 2], vertices[finalPointCount - 1], (glowTop) ? 0.65f : 0.35f);
                        vertices[finalPointCount - 1] = vertices[finalPointCount - 2];
                    }
                    else
                    {
                        vertices[1] = Vector3.Lerp(vertices[0], vertices[1], (glowTop) ? 0.65f : 0.35f);
                        vertices[0] = vertices[1];

                        vertices[finalPointCount - 2] = Vector3.Lerp(vertices[finalPointCount - 2], vertices[finalPointCount - 1], (glowTop) ? 0.65f : 0.35f);
                        vertices[finalPointCount - 1] = vertices[finalPointCount - 2];
                    }
                }
            }
        }

		Color faded = color;
		faded.a = 0;

        // Every vertex starts fully coloured; with glow, even (top) vertices go transparent when
        // glowTop and odd (bottom) ones otherwise.
        for (int i = 0; i < finalPointCount; i++)
		{
            colors[i] = color;

            if(glow)
			{
                if (i % 2 == 0 && glowTop)
                    colors[i] = faded;
                else if (i % 2 != 0 && !glowTop)
                    colors[i] = faded;
			}
		}

        // Fade out trail
        if (trail)
        {
            // Clears alpha on the last min(finalPointCount, 10) − 1 vertices, starting from the
            // final one; with 6 vertices, indices 5 down to 1 are cleared and index 0 is not.
            for (int i = 1; i < (finalPointCount < 10 ? finalPointCount : 10); i++)
            {
                Color c = colors[finalPointCount - i];
                c.a = 0;
                colors[finalPointCount - i] = c;
            }
        }

        // Make sure the ends are clear if glow
        if (!loop && glow)
        {
            // Non-loop glow lines always get fully clear end pairs, overriding the colours set
            // above.
            colors[0] = Color.clear;
            colors[1] = Color.clear;

            colors[finalPointCount - 1] = Color.clear;
            colors[finalPointCount - 2] = Color.clear;
        }

        mesh.vertices = vertices;
        mesh.colors = colors;

        Vector2[] uvs = new Vector2[finalPointCount];

		// Left to right
        for (int i = 0; i < finalPointCount; i++)
        {
            // Both vertices of a point share U equal to the point index, with V 0 on the top edge
            // and 1 on the bottom; vertices 4 and 5 get (2,0) and (2,1).
            if (i % 2 == 0)
                uvs[i] = new Vector2(i * 0.5f, 0);
            else
                uvs[i] = new Vector2((i - 1) * 0.5f, 1);
        }
        mesh.uv = uvs;

        // n vertex pairs give 2n − 2 triangles, one for each vertex except the last two, each
        // taking three indices.
        int indexCount = (finalPointCount - 2) * 3;
        int[] tris = new int[indexCount];
        int nextFreeIndex = 0;

        for (int i = 0; i < finalPointCount - 2; i++)
        {
            // Triangle i uses vertices i, i+1 and i+2; for even i the order is i, i+2, i+1, and for
            // odd i it is i, i+1, i+2, so every triangle of the strip winds the same way.
            if (i % 2 == 0)
            {
                tris[nextFreeIndex] = i;
                tris[nextFreeIndex + 1] = i + 2;
                tris[nextFreeIndex + 2] = i + 1;
            }
            else
            {
                tris[nextFreeIndex] = i;
                tris[nextFreeIndex + 1] = i + 1;
                tris[nextFreeIndex + 2] = i + 2;
            }

            nextFreeIndex += 3;
        }

        mesh.triangles = tris;
        
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of text and returns 64 lowercase hex characters, two per digest byte
    /// via {0:x2}.
    /// </summary>
    public static string GetHashSha256(string text)
    {
        string hash = string.Empty;

        byte[] bytes =  System.Text.Encoding.UTF8.GetBytes(text);
        SHA256Managed hashstring = new SHA256Managed();

        byte[] hashBytes = hashstring.ComputeHash(bytes);

        foreach (byte x in hashBytes) {
            hash += String.Format("{0:x2}", x);
        }

        return hash;
    }

    /// <summary>
    /// Returns true only when image effects, render textures, the depth render-texture format and a
    /// Pro licence are all available; the first missing one returns false.
    /// </summary>
    public static bool CanSupportImageEffects()
    {
        if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
            return false;

        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
            return false;

        if (!Application.HasProLicense())
            return false;

        return true;
    }

    /// <summary>
    /// The as-cast gives null for anything other than a List&lt;object&gt;, so such input, like an
    /// empty list, throws on the index.
    /// </summary>
    public static string ConvertObjectToString(object obj)
    {
        List<object> listObj = obj as List<object>;
        string strObj = string.Empty;
        strObj = listObj[0].ToString();
        
        return strObj;
    }
}
