/*
 * Scrolls background layers with the lead car. In Awake, each layer in parallax is duplicated one
 * bounds-width to the right, and the copies' mesh filters are appended to the MeshMerger's list.
 * Each FixedUpdate moves every layer by the lead car's deltaMovement, slowed by the square of its
 * depth. The copy follows one width behind, and the layer jumps forward once it passes a wrap
 * point. All layers use the width of the first layer's bounds.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class ParallaxCamera : MonoBehaviour
{
	private Transform _camera;	

	// Paralax backgrounds
	public List<Transform> parallax;
	private List<Transform>parallaxCopy;
	public float speed = 0.8f;

	private Bounds _bounds;

	private GameEngine _gameEngine;
	
	private float _carPos = 0.0f;

	private Vector3 _bgTarget;

	private MeshMerger _merger;
	
	public Transform bgCamera;

	private void Awake()
	{
		_merger = GetComponent<MeshMerger>();
		_gameEngine = FindObjectOfType(typeof(GameEngine)) as GameEngine;
		
		// Only the first layer is measured, and its width is used for every layer's offset and
		// wrap point.
		_bounds = getBounds(parallax[0].gameObject);
		
		// create the parallax copies...
		parallaxCopy = new List<Transform>();
		
		// copy the mesh filters for merging
		List<MeshFilter> filters = _merger.meshFilters.ToList();
		
		foreach(Transform p in parallax)
		{
			Transform copy = Instantiate(p) as Transform;
			copy.parent = transform;
			copy.position = p.position + Vector3.right * _bounds.size.x;
			parallaxCopy.Add(copy);			
			
			// merge the duplicates
			MeshFilter[] mf = copy.GetComponentsInChildren<MeshFilter>();
			filters.AddRange(mf.ToList());
		}
		
		// The merger's array is replaced with the original filters plus every copy's filters.
		_merger.meshFilters = filters.ToArray();		
	}
	
	void FixedUpdate()
	{
		CarVO lead = _gameEngine.LeadCar;
		if(lead != null)
		{					
			int index = 0;
			foreach(Transform p in parallax)
			{				
				Vector3 pos = p.localPosition;				
				// Worked example with speed 0.8: layer 0 moves 0.8/1/10 = 0.08 × deltaMovement;
				// layer 1 moves 0.8/4/10 = 0.02 ×; layer 2 moves about 0.0089 ×.
				pos.x += lead.deltaMovement * (speed /((index+1)*(index+1)) / 10);
				p.localPosition = pos;

				parallaxCopy[index].position = p.localPosition + Vector3.right * _bounds.size.x;

				float x = 0;
				// The first layer wraps after half a width, the others after a full width.
				if(index == 0)
				{
					x = -_bounds.size.x / 2; 
				}
				else
				{
					x = -_bounds.size.x;
				}

				if(p.localPosition.x < x)
				{
					// this is back in original position! move it along!
					p.localPosition = parallaxCopy[index].localPosition;
					parallaxCopy[index].position = p.localPosition + Vector3.right * _bounds.size.x;
				}
				
				index ++;
			}
		}
	}
	
	/// <summary>
	/// Uses the object's own renderer bounds. When the x extent is 0, it instead grows bounds from
	/// the object's position over its children's renderers, recursing into any child without a
	/// renderer.
	/// </summary>
	private Bounds getBounds(GameObject objeto)
	{
		Bounds bounds = getRenderBounds(objeto);
		if (bounds.extents.x == 0f)
		{
			bounds = new Bounds(objeto.transform.position, Vector3.zero);
			foreach (Transform child in objeto.transform)
			{
				Renderer childRenderer = child.GetComponent<Renderer>();
				if(childRenderer)
				{										
					bounds.Encapsulate(childRenderer.bounds);
				}else
				{
					bounds.Encapsulate(getBounds(child.gameObject));					
				}
			}
			
		}
		return bounds;
	}
	
	private Bounds getRenderBounds(GameObject objeto)
	{
		// Zero-sized bounds are returned when there is no Renderer, which triggers the child
		// search in getBounds.
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		Renderer render = objeto.GetComponent<Renderer>();
		if(render != null)
		{
			return render.bounds;
		}
		return bounds;
	}

}
