/*
 * Turns a drawn car hierarchy into a physics rover. AddPhysicsToCar adds a CarController and puts
 * every object on the Vehicles layer. It makes the DrawnObject child the chassis and gives the
 * other children colliders and bodies, then reparents them under the chassis and hinges the Circle
 * parts to their parents as wheels. Finally it scales the car and places it ahead of the lead car.
 * CarController.Setup runs after scaling so the chassis bounds it stores match the final size.
 * PhysicsAddedToCar is invoked last with the finished root.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarPhysicsFactory : MonoBehaviour 
{
	/// <summary>
	/// Must be assigned before AddPhysicsToCar, which invokes it with the finished root.
	/// </summary>
	internal System.Action<GameObject>				PhysicsAddedToCar;

	private GameObject 								_root = null;
	private string 									_playerID;
    private ConfigVO                                _config;
    private GameEngine                              _gameEngine;
    private CarController                           _carController;

    /// <summary>
    /// Runs on every AddPhysicsToCar; removing before adding keeps a single subscription however
    /// many cars are built.
    /// </summary>
    private void Setup()
    {
        _gameEngine = FindObjectOfType(typeof(GameEngine)) as GameEngine;
        _config = CMSProxy.Instance.GetConfigVO();
        CMSProxy.Instance.OnConfigDataLoaded -= HandleOnConfigDataLoaded;
        CMSProxy.Instance.OnConfigDataLoaded += HandleOnConfigDataLoaded;
    }

    void HandleOnConfigDataLoaded (CMSProxy sender)
    {
        _config = CMSProxy.Instance.GetConfigVO();
    }

	public void AddPhysicsToCar(GameObject carRoot, string playerID, bool isCPU)
	{
		Setup();

		_playerID = playerID;
		_root = carRoot;

        _carController = _root.AddComponent<CarController>();
        // The first colour for the player becomes the death-burst tint.
        _carController.CarColor = _gameEngine.GetColorForPlayerID(_playerID)[0];
        ChangeLayer(_root.transform);
        LoadWheelsIntoChasis();
        ScaleCar();
        _carController.Setup(isCPU);

		Vector3 pos = Vector3.zero;
		pos.x = _gameEngine.LastLeadCarPosition + _config.defaultDistanceAheadOfLeadCarWhenSpawned;
		pos.y = 22;
		_root.transform.position = pos;

		_root.transform.parent = this.transform;

		PhysicsAddedToCar(_root);
	}
	
	/// <summary>
	/// Renames DrawnObject to Chasis, the name CarController looks up. Children whose names contain
	/// Outline, Inner or Outer get no physics; every other child, the chassis included, gets a
	/// collider and a body. Reparenting waits until after the loop because it changes the root's
	/// child sequence being enumerated.
	/// </summary>
	private void LoadWheelsIntoChasis()
	{
		GameObject go = _root.transform.FindChild("DrawnObject").gameObject;
		go.name = "Chasis";
		CarVO v = go.AddComponent<CarVO>();
		v.playerID = _playerID;
		v.carShapeData = go.GetComponent<Shape>();

		List<Transform> trans = new List<Transform>();
		foreach(Transform t in _root.transform)
		{
			if(t != go.transform)
			{
				trans.Add(t);
			}
			if(t.name.Contains("Outline") || t.name.Contains("Inner") || t.name.Contains("Outer"))
			{
				continue;
			}
			// The second argument marks non-chassis parts, which get the wheel mass scale.
			MakePhysicsObject(t.gameObject, t != go.transform);
		}

		int i = 0;
		int l = trans.Count;
		while(i < l)
		{
			trans[i].parent = go.transform;
			i++;
		}

		AttachWheelsToCar(go);
    }

	/// <summary>
	/// The collider follows the Shape outline, and mass is area times the wheel or body scale; area
	/// 3 with scale 0.5 gives 1.5. Each part starts falling at 10 units per second.
	/// </summary>
	private void MakePhysicsObject(GameObject go, bool isWheel)
	{
		Shape shape = go.GetComponent<Shape>();

		PolygonCollider2D col = go.AddComponent<PolygonCollider2D>();
		col.points = shape.Points;

		Rigidbody2D rig = go.AddComponent<Rigidbody2D>();
        rig.velocity = new Vector2(0, -10);
		rig.mass = shape.Area * (isWheel ? _config.defaultMassScaleForWheels : _config.defaultMassScale);
	}

	/// <summary>
	/// Walks every descendant of the chassis and makes wheels only of those named with Circle but
	/// not Outline, Inner or Outer.
	/// </summary>
	private void AttachWheelsToCar(GameObject chasis)
	{
		Transform[] allTrans = chasis.GetComponentsInChildren<Transform>();

		int i = 0; 
		int l = allTrans.Length;
		while(i < l)
		{
			Transform child = allTrans[i].transform;

			if(child == chasis.transform)
			{
				i++;
				continue;

			}
			if(!child.name.Contains("Circle"))
			{
				i++;
				continue;
			}

			if(child.name.Contains("Outline") || child.name.Contains("Inner") || child.name.Contains("Outer"))
			{
				i++;
				continue;
			}

			SetupNewWheel(child);

			i++;
		}
    }

	private void ScaleCar()
    {
        _root.transform.localScale = new Vector3(_config.defualtRoverScale, _config.defualtRoverScale, _config.defualtRoverScale);
    }

	private void ChangeLayer(Transform root)
    {
        root.gameObject.layer = LayerMask.NameToLayer("Vehicles");
        foreach (Transform child in root)
        {
            ChangeLayer(child);
        }
    }

	private void SetupNewWheel(Transform wheel)
    {
        // Hinged to the wheel's direct parent; for former root children that parent is now the
        // chassis.
        AddJointsToWheel(wheel.gameObject, wheel.parent.gameObject);
        _carController.AddWheel(wheel.gameObject.AddComponent<Wheel>());
	}
	
	private void AddJointsToWheel(GameObject go, GameObject pivot)
    {        
        HingeJoint2D hinges = go.AddComponent<HingeJoint2D>();
        hinges.connectedBody = pivot.GetComponent<Rigidbody2D>();
        hinges.useMotor = true;
        // The wheel's local position is the point on the parent body it turns about; the motor
        // starts as a default JointMotor2D.
        hinges.connectedAnchor = go.transform.localPosition;
        hinges.motor = new JointMotor2D();
	}
}
