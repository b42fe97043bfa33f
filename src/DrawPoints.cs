/*
 * Turns a finger stroke into a physics body for the vehicle. InputManager events drive it: a press
 * decides whether a stroke may start, drags record clamped points and move the spark effect, and
 * release hands the points to MeshBuilder. Building is a callback chain: ShapeCreated adds a
 * collider and runs PostShapeFilter, FilteredShape rebuilds from the filtered points without
 * filtering, and FinalisedShape registers the body for undo and decorates it with a
 * VehicleOutline. An exception during building sends the model down its failure and undo-all path,
 * and only one shape may exist until Reset clears it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Poly2Tri;
using Scaffolding;
using Scaffolding.Geometry;

public class DrawPoints : MonoBehaviour
{
    public Color penColour;
    public Material glowMaterial;
    /// <summary>
    /// Copy of the points from the last release that recorded any; a release with no points leaves
    /// it unchanged.
    /// </summary>
    public List<Vector2> LastPoints;

    public Transform Engine;

    private Camera _uiCamera;
    private Camera _meshCamera;
    private List<Vector2> _points;
    private List<Vector3> _pointsTest;
    private int _frames;
    private LineDrawer _lineDrawer;
    /// <summary>
    /// Set on press when nothing blocks the touch, cleared when tools are disabled and on release;
    /// release builds a shape only while it is true.
    /// </summary>
    private bool _canDraw;
    private bool _enabled;
    private List<UndoAction> _undos;
    /// <summary>
    /// Qualifying drag events from any finger before one becomes the drawing finger;
    /// HandleEventDragged counts them per fingerId.
    /// </summary>
    private List<InputTracker> _trackedDeltas;
    /// <summary>
    /// Non-null once a shape is built; HandleEventPressed refuses to start a stroke until Reset
    /// clears it.
    /// </summary>
    private Shape _lastCreatedShape;
    private DrawingModel _model;
    private DrawingView _view;
    private PostShapeFilter _shapeFilter;
    private InputTracker _inputTracker;
    private InputManager _inputManager;
    /// <summary>
    /// Minimum spacing between kept points, read from config in Awake.
    /// </summary>
    private float _sizeOfRecordedMovement;
    
    private Transform _sparks;

    /// <summary>
    /// Needs InputManager, DrawingModel, DrawingView, PostShapeFilter and the cameras named
    /// UICamera and MeshCamera to exist at wake; OnDestroy removes the same three handlers.
    /// </summary>
    void Awake()
    {
        _points = new List<Vector2>();
        _pointsTest = new List<Vector3>();
        _lineDrawer = GetComponent<LineDrawer>();
        _undos = new List<UndoAction>();

       
       
        EnableTools();

        _inputManager = FindObjectOfType<InputManager>();
        _inputManager.EventDragged += HandleEventDragged;
        _inputManager.EventPressed += HandleEventPressed;
        _inputManager.EventReleased += HandleEventReleased;

        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        _trackedDeltas = new List<InputTracker>();

        _model = FindObjectOfType<DrawingModel>();
        _view = FindObjectOfType<DrawingView>();
        _sizeOfRecordedMovement = CMSProxy.Instance.GetConfigVO().sizeOfRecordedMovement;

        _shapeFilter = gameObject.GetComponent<PostShapeFilter>();

        // The mesh camera is handed to PostShapeFilter here, before any shape can be filtered.
        _meshCamera = GameObject.Find("MeshCamera").camera;
        _shapeFilter.meshCamera = _meshCamera;
    }
    
    void Start()
    {
        // The spark effect is loaded from Resources and parented here; OnDestroy destroys it
        // explicitly.
        GameObject sparks = Instantiate(Resources.Load("DrawingSparks")) as GameObject;
        _sparks = sparks.transform;
        _sparks.parent = transform;

        _sparks.GetComponent<ParticleSystem>().Clear();
    }

    void OnDestroy()
    {
        if(_sparks != null)
        {
            Destroy(_sparks.gameObject);
            _sparks = null;
        }

        _inputManager.EventDragged -= HandleEventDragged;
        _inputManager.EventPressed -= HandleEventPressed;
        _inputManager.EventReleased -= HandleEventReleased;
    }
    
    private bool IsTrackerCurrent(InputTracker tracker)
    {
        return tracker.Equals(_inputTracker);
    }

    /// <summary>
    /// Only the finger that owns the stroke ends it. Bounds go to both filters before building, and
    /// the build must run before ResetDataOnRelease because that replaces _points.
    /// </summary>
    private void HandleEventReleased(InputTracker tracker)
    {
        if(IsTrackerCurrent(tracker))
        {
            if (_canDraw)
            {
                LineFilter.ClampedLineBounds = _model.DrawingBounds;
                _shapeFilter.ClampedLineBounds = _model.DrawingBounds;

                BuildShapeFromPoints(ShapeCreated);
            }

            ResetDataOnRelease();
        }
    }
   
    /// <summary>
    /// Builds a shape from text of the form "x,y|x,y|...". Entries with fewer than two comma fields
    /// are dropped, and a field that fails to parse leaves its coordinate at 0, so "3,abc" becomes
    /// (3, 0). The previous body is destroyed first, then the ShapeCreated chain runs as for a
    /// drawn stroke.
    /// </summary>
    public void ReceivedData(string message)
    {
        string[] splitData = message.Split('|');
        List<Vector2> receivedPoints = new List<Vector2>();
        
        foreach (string split in splitData)
        {
            string[] array = split.Split(',');
            
            if (array.Length < 2)
            {
                continue;
            }

            float xValue = 0;
            float.TryParse(array[0], out xValue);
            float yValue = 0;
            float.TryParse(array[1], out yValue);
            
            receivedPoints.Add(new Vector2(xValue, yValue));
        }

        if (_lastCreatedShape != null)
        {
            Destroy(_lastCreatedShape.BuiltGameObject);
        }

        try
        {
            Color c = penColour;
            c.a = 0.5f;
            MeshBuilder.Instance.BuildMesh2D(receivedPoints, ShapeCreated, c);
        }
        catch 
        {
            ShapeFailedToBuild();
        }

        // If a shape is set by now, its Rigidbody2D is made non-kinematic so physics moves it.
        if (_lastCreatedShape != null)
        {
            _lastCreatedShape.BuiltGameObject.GetComponent<Rigidbody2D>().isKinematic = false;
        }
    }

    /// <summary>
    /// Only exceptions thrown during the BuildMesh2D call itself are caught; FilteredShape passes
    /// filter = false for its rebuild.
    /// </summary>
    private void BuildShapeFromPoints(Action<Shape> callback, bool filter = true)
    {
        try
        {
            Color c = penColour;
            c.a = 0.5f;
            MeshBuilder.Instance.BuildMesh2D(_points, callback, c, filter);
        }
        catch 
        {
            ShapeFailedToBuild();
        }
    }

    /// <summary>
    /// Reports the failure to the model, undoes everything it holds and resets MeshBuilder for the
    /// next attempt.
    /// </summary>
    private void ShapeFailedToBuild()
    {
        _model.DrawingFailed();
        _model.UndoAll();
        MeshBuilder.Instance.ResetIfFailure();
    }

    /// <summary>
    /// First stage: the draft body gets a collider and becomes _lastCreatedShape before
    /// PostShapeFilter runs, and the filter's result comes back in FilteredShape.
    /// </summary>
    private void ShapeCreated(Shape shape)
    {
        AddPhysicsToShape(shape);
        _lastCreatedShape = shape;

        Color c = penColour;
        c.a = 0.5f;
        _shapeFilter.Filter(shape, c, FilteredShape, Engine);
    }

    /// <summary>
    /// Second stage: the draft object is destroyed and the body is rebuilt from the filtered points
    /// with filtering off, ending in FinalisedShape.
    /// </summary>
    private void FilteredShape(List<Vector2> points)
    {
        _points = points;
        Destroy(_lastCreatedShape.BuiltGameObject);
        BuildShapeFromPoints(FinalisedShape, false);
    }

    private void FinalisedShape(Shape shape)
    {
        GameObject obj = shape.BuiltGameObject;
        AddPhysicsToShape(shape);
        _lastCreatedShape = shape;

        _view.ChassisDrawn(obj);
        AddToUndo(obj);

        VehicleOutline outline=obj.AddComponent<VehicleOutline>();
        outline.glowMaterial = glowMaterial;
        outline.color = penColour;

        List<Vector3> newPoints=new List<Vector3>();
        
        // Setup must precede AddLine and AddSegment because it creates the meshes they fill.
        outline.Setup();
         
        foreach(Vector2 v in shape.Points)
        {
            // Points are pushed to z = -2000 because VehicleOutline.AddSegment derives its
            // in-plane normal from that depth; newPoints also collects the inner edges already
            // drawn.
            Vector3 q=v;
            q.z=-2000f;
            
            newPoints.Add(q);
        }

        outline.AddLine(newPoints);

        foreach (DelaunayTriangle triangle in shape.Polygon.Triangles)//set up sides
        {
            Vector3 p0 = new Vector3(triangle.Points[0].Xf, triangle.Points[0].Yf, -2000f);
            Vector3 p1 = new Vector3(triangle.Points[1].Xf, triangle.Points[1].Yf, -2000f);
            Vector3 p2 = new Vector3(triangle.Points[2].Xf, triangle.Points[2].Yf, -2000f);

            
            float side1 = Vector3.Distance(p0, p1);
            float side2 = Vector3.Distance(p1, p2);
            float side3 = Vector3.Distance(p2, p0);
            
            // semiPerimeter holds s, and squaredArea is Heron's product s(s-a)(s-b)(s-c)
            // without the square root, i.e. the squared area. A 3-4-5 triangle gives 6*3*2*1 = 36
            // (area 6) and is kept; below 10, an area under about 3.16, a triangle gets no inner
            // lines.
            float semiPerimeter = (side1 + side2 + side3)/2;
            float squaredArea = semiPerimeter * (semiPerimeter - side1) * (semiPerimeter - side2) * (semiPerimeter - side3);
            
            if(squaredArea < 10)
            {
                continue;
            }
            
            // The two longer sides of each triangle are drawn and the shortest is skipped; IsNewSegment
            // stops an edge shared by two triangles, in either direction, from being drawn twice.
            List<bool> sidesToDraw = FindShortestSide(p0, p1, p2);
            
            if(sidesToDraw[0] == true)
            {
                if(IsNewSegment(newPoints, p0, p1))
                {
                    newPoints.Add(p0);
                    newPoints.Add(p1);
                    outline.AddSegment(p0, p1, false, false);
                }
            }
            if(sidesToDraw[1] == true)
            {
                if(IsNewSegment(newPoints, p1, p2))
                {
                    newPoints.Add(p1);
                    newPoints.Add(p2);
                    outline.AddSegment(p1, p2, false, false);
                }
            }
            if(sidesToDraw[2] == true)
            {
                if(IsNewSegment(newPoints, p2, p0))
                {
                    newPoints.Add(p2);
                    newPoints.Add(p0);
                    outline.AddSegment(p2, p0, false, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns flags for sides p0-p1, p1-p2 and p2-p0, true for all but the shortest; exactly one
    /// side is excluded even when lengths tie.
    /// </summary>
    private List<bool> FindShortestSide (Vector3 p0, Vector3 p1, Vector3 p2)
    {
        bool side1 = true;
        bool side2 = true;
        bool side3 = true;

        Dictionary<int, float> sidesLength = new Dictionary<int, float>();
        sidesLength.Add(0, Vector3.Distance(p0, p1));
        sidesLength.Add(1, Vector3.Distance(p1, p2));
        sidesLength.Add(2, Vector3.Distance(p2, p0));
        
        List<KeyValuePair<int, float>> myList = sidesLength.ToList();

        myList.Sort(delegate (KeyValuePair<int,float> firstPair, KeyValuePair<int, float> nextPair)
        {
        return firstPair.Value.CompareTo(nextPair.Value);
        }
        );
        
        int shortestSide = myList.First().Key;

        if(shortestSide == 0)
        {
            side1 = false;
        }

        if(shortestSide == 1)
        {
            side2 = false;
        }

        if(shortestSide == 2)
        {
            side3 = false;
        }

        List<bool> sides = new List<bool>();
        sides.Add(side1);
        sides.Add(side2);
        sides.Add(side3);

        return sides;
    }

    /// <summary>
    /// Scans the list two entries at a time, starting where the appended edge pairs line up (an odd
    /// outline starts the scan at 1), and returns false when an entry and the next one equal p and
    /// p1 in either order, true otherwise.
    /// </summary>
    private bool IsNewSegment(List<Vector3> points, Vector3 p, Vector3 p1)
    {
        for(int i = points.Count % 2, count = points.Count; i < count; i+=2)
        {
            if(i < count && i + 1 < count)
            {
                if(points[i] == p && points[i + 1] == p1 || points[i] == p1 && points[i + 1] == p)
                {
                    return false;
                }
            }   
        }

        return true;
    }

    /// <summary>
    /// Clears the on-screen line, saves the stroke and returns to the idle state so the next press
    /// starts fresh; sparks stop and are cleared.
    /// </summary>
    private void ResetDataOnRelease()
    {
        _lineDrawer.ClearLine();
        if (_points.Count > 0)
        {
            Vector2[] points = new Vector2[_points.Count];
            _points.CopyTo(points, 0);
            LastPoints = points.ToList();
        }
        _points = new List<Vector2>();
        _canDraw = false;
        _inputTracker = null;

        if (_sparks != null)
        {
            _sparks.GetComponent<ParticleSystem>().emissionRate = 0;
          _sparks.GetComponent<ParticleSystem>().Clear();
        }
    }

    /// <summary>
    /// A press can start a stroke only when the 2D raycast through the main camera hits no
    /// collider, no shape exists yet, and a 3D raycast from the UI camera's point hits nothing. The
    /// pen colour is refreshed from the model on every press.
    /// </summary>
    private void HandleEventPressed(InputTracker tracker)
    {
        Vector3 pos = Camera.main.ScreenToWorldPoint(tracker.position);
        RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.forward);

        _sparks.GetComponent<ParticleSystem>().Clear();
        _pointsTest.Clear();

        penColour = _model.PlayerColor;
        _lineDrawer.lineColor = penColour;
        _canDraw = true;
      
        if (hit.collider != null)
        {
            _canDraw = false;
        }

        if (_lastCreatedShape != null)
        {
            _canDraw = false;
        }

        if (_canDraw)
        {
            pos = _uiCamera.ScreenToWorldPoint(tracker.position);        
            _canDraw = !Physics.Raycast(pos, Vector3.forward);
        }
    }

    /// <summary>
    /// The drawing finger is chosen lazily: only moves above 0.5 on either axis count, and the
    /// first finger with more than five of them (its sixth) becomes _inputTracker, after which this
    /// same event already draws.
    /// </summary>
    private void HandleEventDragged(InputTracker tracker)
    {
        if(!_enabled)
        {
            _canDraw = false;
            return;
        }
           
        if (_inputTracker == null)
        {
            float x = Mathf.Abs(tracker.deltaPosition.x);
            float y = Mathf.Abs(tracker.deltaPosition.y);

            if (x > 0.5f || y > 0.5f)
            {
                _trackedDeltas.Add(tracker);

                if (_trackedDeltas.Where(n => n.fingerId == tracker.fingerId).Count() > 5)
                {
                    _inputTracker = tracker;   
                    _trackedDeltas = new List<InputTracker>();
                }
            }
        }

        if (_canDraw && IsTrackerCurrent(tracker))
        {
            Vector3 screenPos = _uiCamera.ScreenToWorldPoint(_inputTracker.position);
            Vector2 drawingBounds = _model.DrawingBounds;
            // Clamps to a box centred on the origin: bounds (10, 6) give x in [-5, 5] and y in
            // [-3, 3].
            screenPos.x = Mathf.Clamp(screenPos.x,-drawingBounds.x/2,drawingBounds.x/2);
            screenPos.y = Mathf.Clamp(screenPos.y,-drawingBounds.y/2,drawingBounds.y/2);

            // The clamped point goes back to screen space because RecordPenMovement converts it
            // through the main camera, not the UI camera.
            RecordPenMovement(_uiCamera.WorldToScreenPoint(screenPos));
            screenPos.z = 0;
            _sparks.position = screenPos;

            float x = Mathf.Abs(tracker.deltaPosition.x);
            float y = Mathf.Abs(tracker.deltaPosition.y);

            if(x > 0.5f || y > 0.5f)
            {
                _sparks.GetComponent<ParticleSystem>().emissionRate = 250;
            }
            else
            {
                _sparks.GetComponent<ParticleSystem>().emissionRate = 0;
            }

            _sparks.GetComponent<ParticleSystem>().startColor = penColour;
            _sparks.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The input handlers stay subscribed either way; HandleEventDragged checks _enabled to stop
    /// drawing.
    /// </summary>
    public void EnableTools()
    {
        _enabled = true;
        enabled = true;
    }

    public void DisableTools()
    {
        _enabled = false;
        enabled = false;
    }


    /// <summary>
    /// Allows a new stroke, since HandleEventPressed blocks drawing while _lastCreatedShape is set;
    /// the built body itself is not destroyed.
    /// </summary>
    public void Reset()
    {
        _undos.Clear();
        _lastCreatedShape = null;
    }

    public void AddToUndo(GameObject obj)
    {
        _model.AddToUndo(obj);
    }
    
    private void AddPhysicsToShape(Shape shape)
    {
        GameObject obj = shape.BuiltGameObject;
        // The collider's outline comes straight from the shape's points.
        PolygonCollider2D collider = obj.AddComponent<PolygonCollider2D>();
        collider.points = shape.Points;
    }
    
    /// <summary>
    /// The last kept point, or the origin when none, is the reference: a point is kept only when it
    /// lies farther than _sizeOfRecordedMovement in x and y. With 0.2, a move from (1,1) to
    /// (1.1,1.1), about 0.14 away, is drawn by the LineDrawer but not kept for the shape.
    /// </summary>
    private void RecordPenMovement(Vector3 screenPos)
    {
        Vector3 pos = Vector3.zero;
        
        if (_points.Count > 0)
        {
            pos = _points[_points.Count - 1];
        }
            
        Vector3 newPos = Camera.main.ScreenToWorldPoint(screenPos);
        
        if(Vector2.Distance(pos, newPos) > _sizeOfRecordedMovement)
        {
            _points.Add(newPos);
            _pointsTest.Add(newPos);
        }
        
        _lineDrawer.AddPointToLine(newPos);
    }
}
