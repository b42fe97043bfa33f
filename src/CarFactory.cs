/*
 * Turns serialized car drawings into scene objects, one at a time. BuildCar queues each request,
 * and ProcessQueue builds only while no other build is running: it parses the JSON, requests the
 * wheel shapes from CircleBuilder or MeshBuilder, and requests the chassis last.
 * HandleChasisLoaded outlines the chassis, then either hands the car to CarPhysicsFactory, whose
 * completion callback is FinishedBuildingCar, or finishes it directly. FinishImageEffect returns
 * the car to z = 0, invokes the caller's callback, drops the head of the queue and schedules the
 * next build after 0.2 seconds. The current request, the car under construction and the pending
 * wheel positions are shared fields, so only one build can be in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

public class CarFactory : MonoBehaviour
{	
	public Material chasisMaterial;
	public Material glowMaterial;
	
    /// <summary>
    /// Pending build requests. Index 0 is the one being built while _building is true, and it is
    /// removed only when that build finishes or is skipped.
    /// </summary>
    private List<CarFactoryVO> _queuedCarData;
    private CarFactoryVO _currentCar;
    private CarPhysicsFactory _carCreator;
    private GameEngine _gameEngine;
    private GameObject _lastCar;
    /// <summary>
    /// Wheel centres read from the JSON. HandleWheelLoaded consumes them front to back as each
    /// wheel shape arrives.
    /// </summary>
    private List<Vector2> _wheelPositions;

    private string _carPlayerID;
    private GameObject _playerMarker;
    private CaptureImage _captureImage;
    private bool _building;
	
	private void Awake ()
	{
        // The physics factory reports completion through PhysicsAddedToCar, so this assignment
        // routes physics builds back into FinishedBuildingCar.
        _carCreator = FindObjectOfType(typeof(CarPhysicsFactory)) as CarPhysicsFactory;
        _carCreator.PhysicsAddedToCar = FinishedBuildingCar;
        _gameEngine = FindObjectOfType(typeof(GameEngine)) as GameEngine;
        _playerMarker = Resources.Load("GameAssets/PlayerMarker") as GameObject;
        // _captureImage is set only when a child named Camera exists. The physics path outside
        // single-player mobile calls Capture on it.
        if (transform.FindChild("Camera"))
            _captureImage = transform.FindChild("Camera").GetComponent<CaptureImage>();
	}

    internal void BuildCar(string carPointData, Action<GameObject> callback, bool usesPhysics)
    {
        if (_queuedCarData == null)
            _queuedCarData = new List<CarFactoryVO>();

        CarFactoryVO carVO = new CarFactoryVO();
        carVO.json = carPointData;
        carVO.callback = callback;
        carVO.usesPhysics = usesPhysics;

        _queuedCarData.Add(carVO);

        ProcessQueue();
    }

    void ProcessQueue()
    {
        // A request that arrives during a build only waits in the queue. It is picked up from
        // FinishImageEffect or from the skip path below.
        if (_queuedCarData.Count > 0 && !_building)
        {
            _building = true;
            _currentCar = _queuedCarData[0];

            string data = _currentCar.json;

            Dictionary<string, object> points = DeserializePoints(data);

            _wheelPositions = new List<Vector2>();
            _lastCar = new GameObject();			
			_lastCar.transform.parent = transform;
			// The car is built far from the z = 0 plane until FinishImageEffect moves it back.
			_lastCar.transform.position = new Vector3(0, 0, -10000f);
			_lastCar.name = "Car";

            // PlayerID and DrawnObject are removed, so the loop below sees only shape and position
            // entries.
            _carPlayerID = Utils.ConvertObjectToString(points["PlayerID"]);
            points.Remove("PlayerID");
			
			// Without a chassis entry the request is dropped and the next one is processed at
			// once; the dropped request's callback is never invoked.
			if(!points.ContainsKey("DrawnObject"))
			{
				Destroy(_lastCar);
				_building = false;
				_queuedCarData.RemoveAt(0);
				ProcessQueue();
				return;
			}
			
			object chasis = points["DrawnObject"];
			points.Remove("DrawnObject");

			// Element 1 of the player's colours tints the wheels and element 0 tints the chassis.
			// With no GameEngine, both are white.
			Color color = _gameEngine == null ? Color.white : _gameEngine.GetColorForPlayerID(_carPlayerID) [1];				

            foreach (KeyValuePair<string, object> kvp in points)
            {
                // Keys such as Circle1Position hold a wheel centre as an x,y pair, and keys such
                // as Circle1 hold either a radius or a flat outline. HandleWheelLoaded pairs each
                // built wheel with the oldest stored position, so placement depends on each
                // Position key being enumerated before its shape key, which is the order
                // SaveShapeToJson adds them in.
                if (kvp.Key.Contains("Circle") && kvp.Key.Contains("Position"))
                {					
                    List<Vector2> circlePoints = ConvertObjectToVectorList(kvp.Value);
                    _wheelPositions.Add(circlePoints[0]);
                }
                else
                {
                    // Non-position keys without Circle in the name are ignored here.
                    if (!kvp.Key.Contains("Position"))
                    {
						if(kvp.Key.Contains("Circle"))
						{						
		                    List<object> circleTest = kvp.Value as List<object>;
							color.a = 1f;
		                    // A one-element list is a radius: for example, ["1.5"] builds a circle
		                    // of radius 1.5. Longer lists are outline points.
		                    if (circleTest.Count == 1)
		                    {
		                        float radius = float.Parse(circleTest[0].ToString());

                                CircleBuilder.Instance.VertexColor = color;
		                        Shape circle = CircleBuilder.Instance.BuildCircle2D(radius, false);
								HandleWheelLoaded(circle);	
		                    }
		                    else
		                    {
		                        List<Vector2> convertedPoints = ConvertObjectToVectorList(kvp.Value);
								MeshBuilder.Instance.BuildMesh2D(convertedPoints, HandleWheelLoaded, color, false, true);
		                    }
						}
                    }
                }
            }
			color = _gameEngine == null ? Color.white : _gameEngine.GetColorForPlayerID(_carPlayerID) [0];				
			// The chassis fill is semi-transparent, while the wheel colour was forced opaque
			// above.
			color.a = 0.55f;
            MeshBuilder.Instance.BuildMesh2D(ConvertObjectToVectorList(chasis), HandleChasisLoaded, color, false, true);
        }
    }

    Dictionary<string, object> DeserializePoints(string data)
    {
        return Json.Deserialize(data) as Dictionary<string, object>;
    }

    /// <summary>
    /// Reads a flat list as x,y pairs: for example, [1, 2, 3, 4] gives (1,2) and (3,4). Each value
    /// is parsed from its string form.
    /// </summary>
    List<Vector2> ConvertObjectToVectorList(object obj)
    {
        List<object> points = obj as List<object>;
        List<Vector2> vPoints = new List<Vector2>();
        for (int i = 0, count = points.Count; i < count; i += 2)
        {
            Vector2 point = new Vector2();
            point.x = float.Parse(points [i].ToString());
            point.y = float.Parse(points [i + 1].ToString());
            vPoints.Add(point);
        }

        return vPoints;
    }

    void HandleChasisLoaded(Shape shape)
    {
		shape.BuiltGameObject.transform.parent = _lastCar.transform;
        shape.BuiltGameObject.transform.localPosition = Vector3.zero;

        VehicleOutline vo = shape.BuiltGameObject.AddComponent<VehicleOutline>();
        vo.glowMaterial = glowMaterial;
        if(_currentCar.usesPhysics){
            // Physics cars get a glow twice the outline width.
            vo.glowWidth = vo.width * 2;
        }
		vo.color = _gameEngine == null ? Color.white : _gameEngine.GetColorForPlayerID(_carPlayerID)[0];
        vo.Setup();
		
		List<Vector3> points = new List<Vector3>();
		foreach(Vector2 p in  shape.Points)
		{
			Vector3 p2 = p;
			p2.z = -2000;
			points.Add(p2);
		}
		
		vo.AddLine(points, PlatformProxy.IsMode(Mode.MuseumProjector));
	
		// Adds the interior triangle edges from the triangulation, skipping small triangles and
		// edges already in the list.
		foreach(Poly2Tri.DelaunayTriangle d in shape.Polygon.Triangles)
		{						
			Vector3 p0 = new Vector3(d.Points[0].Xf, d.Points[0].Yf, -2000);
			Vector3 p1 = new Vector3(d.Points[1].Xf, d.Points[1].Yf, -2000);
			Vector3 p2 = new Vector3(d.Points[2].Xf, d.Points[2].Yf, -2000);
			
			float a = Vector3.Distance(p0, p1);
			float b = Vector3.Distance(p1, p2);
			float c = Vector3.Distance(p2, p0);
						
			float s = (a + b + c) / 2f;
			// Heron's product without the square root, so this is the squared area. A 3-4-5
			// triangle gives s = 6 and 6*3*2*1 = 36 (area 6), and the cutoff of 20 drops triangles
			// whose area is under about 4.47.
			float area = s * (s - a) * (s - b) * (s - c);				
			
			if(area < 20)
			{
				continue;
			}
			
			// Each accepted edge is appended as a pair, so IsNewSegment can match it in either
			// direction and an edge shared by two triangles is drawn once.
			if(IsNewSegment(points, p0, p1))
			{
				points.Add(p0);
				points.Add(p1);
				vo.AddSegment(p0, p1, false, PlatformProxy.IsMode(Mode.MuseumProjector), true);
			}

			if(IsNewSegment(points, p1, p2))
			{
				points.Add(p1);
				points.Add(p2);
				vo.AddSegment(p1, p2, false, PlatformProxy.IsMode(Mode.MuseumProjector), true);
			}
			
			if(IsNewSegment(points, p2, p0))
			{
				points.Add(p2);
				points.Add(p0);
				vo.AddSegment(p2, p0, false, PlatformProxy.IsMode(Mode.MuseumProjector), true);
			}
		}

        shape.BuiltGameObject.GetComponent<MeshRenderer>().material = chasisMaterial;

        if (_currentCar.usesPhysics)
        {
            TurnCarIntoPhysicsObject();
        }
        else
        {
            FinishedBuildingCar(_lastCar);
        }
    }
	
	/// <summary>
	/// Scans points two at a time as segments (0-1, 2-3, …) and returns false when p and p1 match
	/// one of them in either direction. A trailing unpaired point is ignored.
	/// </summary>
	bool IsNewSegment(List<Vector3> points, Vector3 p, Vector3 p1)
	{
		for(int i = 0, count = points.Count; i < count; i+=2)
		{
			if(i < count && (i + 1) < count)
			{
				if((points[i] == p && points[i + 1] == p1) || (points[i] == p1 && points[i + 1] == p))
				{
					return false;
				}
			}
		}		
		
		return true;
	}

    /// <summary>
    /// A wheel that arrives with no stored position left is not parented to the car. Placed wheels
    /// sit at local z = -1.
    /// </summary>
    void HandleWheelLoaded(Shape shape)
    {
        if (_wheelPositions.Count > 0)
        {
            Vector3 position = _wheelPositions[0];
            position.z = -1;

			shape.BuiltGameObject.transform.parent = _lastCar.transform;
			shape.BuiltGameObject.transform.localPosition = position;           
			shape.BuiltGameObject.name = "Circle";     
            _wheelPositions.RemoveAt(0);
        }
    }

    /// <summary>
    /// In single-player, only an id containing Surface1 is human (DrawingModel uses PlayerSurface1
    /// there). In other modes, ids containing CPU are computer-controlled.
    /// </summary>
    void TurnCarIntoPhysicsObject()
    {
        bool isCPU = false;

        if (PlatformProxy.IsMode(Mode.SinglePlayer))
        {
            isCPU = !_carPlayerID.Contains("Surface1");
        }
        else
        {
            isCPU = _carPlayerID.Contains("CPU");
        }

		_carCreator.AddPhysicsToCar(_lastCar, _carPlayerID, isCPU);
    }

    /// <summary>
    /// Receives the car either from CarPhysicsFactory or directly from HandleChasisLoaded. It
    /// relies on _currentCar still being the request at the head of the queue.
    /// </summary>
    void FinishedBuildingCar(GameObject car)
    {	
        if (_currentCar.usesPhysics)
        {
            AddPlayerMarker(car);

            // Physics cars need a child named Chasis carrying a CarVO, which receives the source
            // JSON.
            Transform p = car.transform.FindChild("Chasis");
            CarVO carVO = p.GetComponent<CarVO>();
            carVO.json = _currentCar.json;

            if (PlatformProxy.IsMode(Mode.SinglePlayer) && carVO.json.Contains("Mobile"))
            {
                FinishImageEffect(car);
            }
            else
            {
                // Bodies are made kinematic before the image capture. Single-player mobile cars
                // skip the capture and finish at once.
                Rigidbody2D[] bodies = p.GetComponentsInChildren<Rigidbody2D>();

                foreach (Rigidbody2D body in bodies)
                {
                    body.isKinematic = true;
                }

                _captureImage.Capture(car, FinishImageEffect);
            }
			
			// The engine receives the car as soon as Capture has been started, not from
			// FinishImageEffect.
			_gameEngine.AddCar(carVO);
        }
        else
        {
            FinishImageEffect(car);
        }
    }

    void FinishImageEffect(GameObject car)
    {
		Vector3 position = _lastCar.transform.position;
		position.z = 0;
		_lastCar.transform.position = position;
		
        _currentCar.callback(car);
        _building = false;

        _queuedCarData[0] = null;
        _queuedCarData.RemoveAt(0);        

        // During the 0.2 second delay _building is already false, so a BuildCar call in between
        // starts its build immediately.
        Invoke("ProcessQueue", .2f);
    }

    void AddPlayerMarker(GameObject car)
    {
        GameObject marker = Instantiate(_playerMarker) as GameObject;
        PlayerMarkerDisplay display = marker.GetComponent<PlayerMarkerDisplay>();
        // The marker is parented under the Chasis child and follows it and its CarVO.
        display.target = car.transform.FindChild("Chasis").transform;
        display.carData = display.target.GetComponent<CarVO>();
        marker.transform.parent = car.transform.FindChild("Chasis").transform;
    }	
}
