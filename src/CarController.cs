/*
 * Drives one rover built from a chassis Rigidbody2D and a list of Wheel components. Setup reads
 * speeds from the config and caches the chassis, and AddWheel fills the wheel list; the hover,
 * boost and destroy effects all act on that shared list and body. Hover and boost each start a
 * ResetAfterDelay timer whose callback undoes the effect, plus a per-frame coroutine that keeps
 * the effect object following the chassis. DestroyCar sets _destroyingCar, which blocks new
 * effects and skips pending reset callbacks. It then fades the meshes and clears both effects, and
 * either removes the car at once or plays a rise, shrink and particle burst first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CarController : MonoBehaviour 
{
    /// <summary>
    /// Tint given to the death particle burst in PlayParticleEffect; CarPhysicsFactory assigns it
    /// before Setup.
    /// </summary>
    public Color 									CarColor;

	private string 									_playerID;
	/// <summary>
	/// Set once by DestroyCar and never cleared; the effect entry points, the reset timer and the
	/// hover loop all check it.
	/// </summary>
	private bool 									_destroyingCar;
	/// <summary>
	/// Filled through AddWheel, which can run before Setup, so both methods create the list lazily
	/// and neither order loses wheels.
	/// </summary>
	private List<Wheel> 							_wheels = null;
    private TerrainModel 							_terrainModel;
	private bool 									_isCPU;
    /// <summary>
    /// Current step of the CPU ramp, read and advanced only by RampUpWheelSpeed.
    /// </summary>
    private int 									_wheelSpeed;
	
	/// <summary>
	/// Default motor speed that the ramp and ResetWheels leave the wheels at.
	/// </summary>
	private int 									_speed;
	/// <summary>
	/// Both the first value of the CPU ramp and the amount added each frame.
	/// </summary>
	private int 									_speedIncrease;

	/// <summary>
	/// Taken from the chassis world bounds at Setup time: x is 1.5 times the right (or left) bound
	/// and y is the bottom bound. RunHoverMode places its front and back rays with them.
	/// </summary>
	private Vector3 								_vehicleFront;
	private Vector3 								_vehicleBack;

	private Transform 								_chasis;
	private Rigidbody2D 							_rigidbody;
    private ConfigVO                                _config;

	/// <summary>
	/// Prefabs loaded only in single-player mode; in other modes these stay null.
	/// </summary>
	private GameObject 								_sparksRef;
	private GameObject 								_sparksObj;
	private GameObject 								_boostRef;
	private GameObject 								_boostObj;
	/// <summary>
	/// Hover target from the previous fixed step, used to smooth vertical motion.
	/// </summary>
	private Vector3 								prevPos;

	/// <summary>
	/// Quaternion z component the hover loop eases the chassis toward; kept between steps so tilt
	/// holds when no track is found.
	/// </summary>
	float 											vz;
    private bool                                    _useCallback;
	/// <summary>
	/// Handles to the pending reset timers, so a repeat boost or hover can stop the old timer and
	/// count its full duration from the new call.
	/// </summary>
	private IEnumerator 							_boostReset;
	private IEnumerator 							_hoverReset;

	/// <summary>
	/// Public so HOTween can tween it by name; UpdateChasisPos applies only its change since
	/// _oldAnimatedChasisPos.
	/// </summary>
	public Vector3                                  NewAnimatedChasisPos;

	private Vector3                                 _oldAnimatedChasisPos;
	
    private GameObject                              _deathEffect;
	
	public bool IsCPU()
	{
		return _isCPU;
	}

	/// <summary>
	/// Needs a child named Chasis that has a renderer and a Rigidbody2D, and must run before any
	/// effect method. The event subscription made here is removed in OnDestroy.
	/// </summary>
	public void Setup(bool isCPU)
	{
		_isCPU = isCPU;
		_terrainModel = FindObjectOfType<TerrainModel>();
        _terrainModel.EventCarCreated += HandleEventCarCreated;
        _config = CMSProxy.Instance.GetConfigVO();
		_speed = _config.defaultMotorSpeed;
		_speedIncrease = _config.defaultCPUMotorIncrease;
		_chasis = transform.FindChild("Chasis");
		_vehicleFront = new Vector3(_chasis.renderer.bounds.max.x * 1.5f, _chasis.renderer.bounds.min.y, 0);
		_vehicleBack =  new Vector3(_chasis.renderer.bounds.min.x * 1.5f, _chasis.renderer.bounds.min.y, 0);
		if(_wheels == null)
		{			
			_wheels = new List<Wheel>();
		}
		_rigidbody = _chasis.GetComponent<Rigidbody2D>();
        if (PlatformProxy.IsMode(Mode.SinglePlayer))
        {
            _sparksRef = Resources.Load("HoverSparks") as GameObject;
            _boostRef = Resources.Load("BoostSparks") as GameObject;
        }
	}

    /// <summary>
    /// Unsubscribes so the terrain model holds no handler on a destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
        if(_terrainModel != null)
	        _terrainModel.EventCarCreated -= HandleEventCarCreated;
    }

    /// <summary>
    /// The created object is not inspected, so every notification restarts the ramp on a CPU car.
    /// </summary>
    private void HandleEventCarCreated(GameObject go)
    {
        if(_isCPU)
        {
            ChangeSpeedOfWheelsForCPU();
        }
    }

	public void AddWheel(Wheel wheel)
	{
		if(_wheels == null)
		{			
			_wheels = new List<Wheel>();
		}
		
		_wheels.Add(wheel);
	}
	
	private void ChangeSpeedOfWheelsForCPU()
    {
        _wheelSpeed = _speedIncrease;

        StartCoroutine(RampUpWheelSpeed());
    }

    /// <summary>
    /// Enters hover: gravity off, motion stopped, wheels shrunk with colliders off, sparks
    /// attached, and RunHoverMode steering the car each fixed step until the timed
    /// ResetHoverAndScatter reverses it all. A repeat call restarts both the loop and the timer.
    /// </summary>
    public void EnableHoverAndScatter(float duration)
    {
		if (_destroyingCar || transform == null)
			return;

		ToggleRigidbodyEnabled(false);

		// Started by name so that the by-name StopCoroutine calls here and in ResetHoverAndScatter
		// can stop it.
		StopCoroutine("RunHoverMode");
		StartCoroutine("RunHoverMode");

        _rigidbody.angularVelocity = 0;
        _rigidbody.velocity = Vector2.zero;

		ScaleAllWheels(Vector3.zero);

		// Keeps at most one spark object alive.
		if(_sparksObj != null)
			Destroy(_sparksObj);

		int i = 0;
		int l = _wheels.Count;
		while(i < l)
		{
			_wheels[i].collider2D.enabled = false;
			i++;
		}

		_sparksObj = Instantiate(_sparksRef) as GameObject;
		_sparksObj.transform.parent = _chasis;
	
		// Initial local placement; the follow coroutine replaces it in world space from the next
		// frame on.
		_sparksObj.transform.localPosition = new Vector3(0, _vehicleFront.y * 7 , -50);
		_sparksObj.transform.rotation = _chasis.rotation;
		_sparksObj.transform.localRotation = Quaternion.Euler(new Vector3(90,0,0));

        SoundProxy.PlaySFX("data", 0.5f);

		if(_hoverReset != null)
			StopCoroutine(_hoverReset);
		_hoverReset = ResetAfterDelay(duration, ResetHoverAndScatter);
		StartCoroutine(_hoverReset);
		StartCoroutine("KeepSparksVFXBehindRover");
	}

	/// <summary>
	/// Runs until ResetHoverAndScatter stops it by name. Each frame it puts the sparks half the
	/// renderer height below the chassis centre and pins their rotation in world space, whatever
	/// the chassis tilt.
	/// </summary>
	private IEnumerator KeepSparksVFXBehindRover()
	{
		while(true)
		{
			_sparksObj.transform.position = new Vector3(_chasis.position.x, _chasis.position.y - _chasis.renderer.bounds.size.y / 2 , -50);
			_sparksObj.transform.rotation = Quaternion.Euler(new Vector3(90,0,0));
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Only switches gravityScale between 1 and 0; the body keeps being simulated either way.
	/// </summary>
	private void ToggleRigidbodyEnabled(bool enabled)
	{
		if(_rigidbody != null)
		{
				_rigidbody.gravityScale = enabled ? 1 : 0;
		}
	}

	/// <summary>
	/// Undoes EnableHoverAndScatter. ContinueRemovingCar also calls it during removal, when the
	/// forward push is skipped.
	/// </summary>
	private void ResetHoverAndScatter()
	{
        SoundProxy.FadeOutSFX("data");

		StopCoroutine("KeepSparksVFXBehindRover");
		StopCoroutine("RunHoverMode");
		ScaleAllWheels(Vector3.one);
		ToggleRigidbodyEnabled(true);
		Destroy(_sparksObj);

		if(!_destroyingCar)
		{
			_rigidbody.angularVelocity = 0;
			// Pushes the car right at 10 units per second, so it leaves hover moving forward.
			_rigidbody.velocity = Vector2.right * 10;
		}

		int i = 0;
		int l = _wheels.Count;
		while(i < l)
		{
			_wheels[i].collider2D.enabled = true;
			i++;
		}
	}
	
	/// <summary>
	/// Kills running tweens on each wheel first, so a shrink and a regrow started within 0.2 s do
	/// not both drive localScale.
	/// </summary>
	private void ScaleAllWheels(Vector3 scale)
    {
        foreach (Wheel wheel in _wheels)
        {
			HOTween.Kill(wheel.transform);
            HOTween.To(wheel.transform, 0.2f, new TweenParms().Prop("localScale", scale).Ease(EaseType.EaseInOutQuad));
        }
    }

    /// <summary>
    /// Boost: sets every wheel to wheelSpeed and attaches a boost effect; after duration,
    /// ResetWheels restores _speed. A repeat boost stops the earlier timer.
    /// </summary>
    public void SetWheelSpeed(int wheelSpeed, float duration)
    {
		if(_destroyingCar)
			return;

		int i = 0;
		int l = _wheels.Count;
		while(i < l)
		{
			_wheels[i].SetWheelSpeed(wheelSpeed);
			i++;
		}

		if(_boostObj != null)
			Destroy(_boostObj);

		_boostObj = Instantiate(_boostRef) as GameObject;
		_boostObj.transform.parent = _chasis;

		// World right expressed in chassis space, so the offset lies behind the car along world x
		// even when the chassis is tilted. The distance is three times the chassis world width; a
		// width of 2 gives 6 units back.
		Vector3 right = _chasis.InverseTransformDirection(Vector3.right);
		Vector3 pos = Vector3.zero - right * (_chasis.renderer.bounds.size.x * 3);
		pos.z = -50;

		_boostObj.transform.localPosition = pos;
		_boostObj.transform.rotation = _chasis.rotation;
		_boostObj.transform.rotation = Quaternion.Euler(new Vector3(0,-90,0));

        SoundProxy.PlaySFX("loading_sfx", 0.5f);

		if(_boostReset != null)
			StopCoroutine(_boostReset);
		_boostReset = ResetAfterDelay(duration, ResetWheels);
		StartCoroutine(_boostReset);
		StartCoroutine("KeepBoostVFXBehindRover");
    }

	/// <summary>
	/// Recomputes the offset every frame because tilt changes its direction. ResetWheels stops it
	/// by name.
	/// </summary>
	private IEnumerator KeepBoostVFXBehindRover()
	{
		while(true)
		{
			Vector3 right = _chasis.InverseTransformDirection(Vector3.right);
			Vector3 pos = Vector3.zero - right * (_chasis.renderer.bounds.size.x * 3);
			pos.z = -50;
			
			_boostObj.transform.localPosition = pos;
			_boostObj.transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Shared timer for both effects. The callback is skipped once removal has begun, because
	/// ContinueRemovingCar runs both resets itself.
	/// </summary>
	private IEnumerator ResetAfterDelay(float duration, System.Action callback)
    {
        yield return new WaitForSeconds(duration);

        if(!_destroyingCar)
            callback();
    }

	/// <summary>
	/// Restores the default speed on every wheel, then stops the follow loop and removes the boost
	/// object.
	/// </summary>
	private void ResetWheels()
    {
        SoundProxy.FadeOutSFX("loading_sfx");

		int i = 0;
		int l = _wheels.Count;
		while(i < l)
		{
			_wheels[i].SetWheelSpeed(_speed);
			i++;
		}
		StopCoroutine("KeepBoostVFXBehindRover");
		Destroy(_boostObj);
    }

	/// <summary>
	/// With _speedIncrease 5 and _speed 20, the wheels get 5, 10 and 15 on successive frames, then
	/// the loop exits at 20 and the final pass sets exactly _speed. It needs a positive step to
	/// finish.
	/// </summary>
	private IEnumerator RampUpWheelSpeed()
    {
        int i = 0;
		int l = _wheels.Count;
		while(_wheelSpeed < _speed)
		{
			i = 0;
			// The count is read again each frame, so wheels added during the ramp are included.
			l = _wheels.Count;
			while(i < l)
			{
				_wheels[i].SetWheelSpeed(_wheelSpeed);
				i++;
			}
			
			yield return new WaitForEndOfFrame();

			_wheelSpeed += _speedIncrease;
		}

		i = 0;
		l = _wheels.Count;
		while(i < l)
		{
			_wheels[i].SetWheelSpeed(_speed);
			i++;
		}
    }

	/// <summary>
	/// Each fixed step casts three downward rays to build a target position and checks whether
	/// track lies above. It then sets a velocity toward the target and eases the tilt. The loop
	/// ends when removal starts or when it is stopped by name.
	/// </summary>
	private IEnumerator RunHoverMode()
	{
		vz = _chasis.localRotation.z;
		while(!_destroyingCar)
		{
			_rigidbody.angularVelocity = 0;

			Vector3 newPosition = Vector3.zero;
			Vector2 hitNormal = Vector2.zero;
			Vector2 tempNormal = Vector2.zero;

			RayCastPosition(_chasis.position + Vector3.up * _vehicleFront.y + _chasis.right * _vehicleFront.x, - Vector3.up, _vehicleFront, ref newPosition, ref hitNormal, Color.red);
			RayCastPosition(_chasis.position + Vector3.up * _vehicleFront.y + _chasis.right * _vehicleBack.x,  - Vector3.up, _vehicleBack, ref newPosition, ref tempNormal, Color.blue);
			RayCastPosition(_chasis.position + Vector3.up * _vehicleFront.y, - Vector3.up, Vector3.zero, ref newPosition, ref tempNormal, Color.white);

			bool upsideDown = false;
			// Casts upward from below the chassis: a TrackPiece hit means the car is under track,
			// so this step's target is ignored.
			RaycastHit2D[] hit2d = Physics2D.RaycastAll(_chasis.position - Vector3.up * _vehicleFront.y, Vector3.up);
			Debug.DrawRay(_chasis.position - Vector3.up * _vehicleFront.y, Vector3.up);
			foreach(RaycastHit2D hit in hit2d)
			{
				if(hit.collider != null && hit.collider.name.Contains("TrackPiece"))
				{
					upsideDown = true;
					break;
				}
			}
			Quaternion rot = _chasis.localRotation;

			// newPosition stays zero when no ray found track; velocity is then left alone and only
			// the tilt eases toward the kept vz.
			if(newPosition != Vector3.zero && !upsideDown)
			{
				// When all three rays hit, the centre call multiplied the running sum by 1.5, so
				// the target is 1.5 × (front + back + centre) / 4. Three equal hits p give 1.125
				// p.
				newPosition /= 4;
				bool moveOut = false;

				Debug.DrawRay(_chasis.position + Vector3.up * _vehicleFront.y - _chasis.right * _vehicleFront.x, -_chasis.right);
				// Casts backward along the chassis. A TrackPiece within 6 units of the front point
				// lifts the target 5% of the way toward y + 2·dist; for example, dist 4 adds 0.4.
				hit2d = Physics2D.RaycastAll(_chasis.position + Vector3.up * _vehicleFront.y - _chasis.right * _vehicleFront.x, -_chasis.right);
                foreach(RaycastHit2D hit in hit2d)
				{
					if(hit.collider != null && hit.collider.name.Contains("TrackPiece"))
					{
						float dist = Vector2.Distance(hit.point, _chasis.position + _vehicleFront);
						if(dist < 6)
						{
							newPosition.y = Mathf.Lerp(newPosition.y, newPosition.y + dist * 2, 0.05f);
							moveOut = true;
						}
						break;
					}
				}

				if(!moveOut)
				{
					// Otherwise it smooths against the last target, using 0.09 when rising and
					// 0.05 when falling, so the car climbs faster than it sinks.
					float yDelta = newPosition.y - prevPos.y;
					float time = (yDelta > 0) ? 0.09f : 0.05f;
					newPosition.y = Mathf.Lerp(prevPos.y, newPosition.y, time);
				}
				
				// Horizontal motion comes only from the config: the target is always
				// hoverForwardSpeed ahead of the chassis.
				newPosition.x = _chasis.position.x + _config.hoverForwardSpeed;
				// Velocity that covers 10% of the gap in one fixed step. A gap of 2 units with
				// fixedDeltaTime 0.02 gives 0.2 / 0.02 = 10 units per second.
				Vector3 d = Vector3.Lerp(_chasis.position, newPosition, 0.1f) - _chasis.position;
                d /= Time.fixedDeltaTime;
				
				_rigidbody.angularVelocity = 0;
				_chasis.rigidbody2D.velocity = d;

				// Only the front ray's normal sets the tilt; a normal x of 0.5 gives vz = -0.1.
				vz = -(hitNormal.x * 0.2f);
			}
			rot.z = vz;

			// The 0.05 factor eases the chassis toward the target rotation over many steps.
			_chasis.localRotation = Quaternion.Lerp(_chasis.localRotation, rot, 0.05f);

			// Stored even when no ray hit; the next step's smoothing then starts from y 0.
			prevPos = newPosition;

			ScatterRocks();

			yield return new WaitForFixedUpdate();
		}
	}
	

	/// <summary>
	/// Adds to position and normal the first TrackPiece hit in the returned array. The position
	/// added is the point 3 units back up the ray, minus dir. Nothing changes when no TrackPiece is
	/// hit. A zero dir marks the centre call, which also scales the whole running sum by 1.5.
	/// </summary>
	private void RayCastPosition(Vector3 point, Vector3 raycastDir, Vector3 dir, ref Vector3 position, ref Vector2 normal, Color col)
	{
		//start raycast above actual position to make sure it catches the plane
		Debug.DrawRay(point, raycastDir * 3, col);
		RaycastHit2D[] hit2d = Physics2D.RaycastAll(point, raycastDir);
		
		foreach(RaycastHit2D hit in hit2d)
		{
			if(hit.collider != null && hit.collider.name.Contains("TrackPiece"))
			{
                Vector3 hitPoint = hit.point;
                Vector3 newPos = hitPoint + -raycastDir * 3;
				newPos -= dir;
                
				normal = normal + hit.normal;
				position = position + newPos;

				if(dir == Vector3.zero)
				{
					position = position * 1.5f;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Pushes every non-kinematic body within rockScatterRadius away from the chassis. The force
	/// grows with distance because dir is not normalised. Bodies named with Circle, the car's
	/// wheels, are skipped, and the chassis itself gets zero force because its offset is zero.
	/// </summary>
	private void ScatterRocks()
	{
		Collider2D[] hitColliders = Physics2D.OverlapCircleAll(_chasis.position, _config.rockScatterRadius);
		
		foreach (Collider2D hit in hitColliders) 
		{
			Rigidbody2D rock = hit.attachedRigidbody;
			if(rock != null && !rock.isKinematic && !rock.name.Contains("Circle"))
			{
				Vector2 dir = hit.transform.position - _chasis.position;	
				rock.AddForce(dir * _config.rockScatterForce);
			}
		}
	}

	/// <summary>
	/// Only the first call acts; later calls are ignored. It freezes the body and stores the id and
	/// callback choice for RemoveCar.
	/// </summary>
	public void DestroyCar(string playerID, bool useCallBack = true)
	{
		if(!_destroyingCar)
		{
			_destroyingCar = true;
			_rigidbody.isKinematic = true;
			_rigidbody.velocity = Vector3.zero;
			_playerID = playerID;
			_useCallback = useCallBack;

			StartCoroutine(DesaturateRover());
		}
	}

	/// <summary>
	/// The fade runs only when Chasis/CarPlaneGlow exists. Over 20 frames, vertex saturation and
	/// brightness are scaled by 0.991 and glow _Alpha by 0.9 each frame, ending near 0.835 and 0.12
	/// of their start values.
	/// </summary>
	private IEnumerator DesaturateRover()
	{
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();

		Transform carPlane = transform.FindChild("Chasis/CarPlaneGlow");
		if(carPlane != null)
		{
			Material mat = carPlane.renderer.material;
			int passes = 0;

			while(passes < 20)
			{
				foreach(MeshFilter m in filters)
				{
					// Reading m.mesh gives this filter its own mesh instance, so the colour change
					// stays on this car.
					Mesh mesh = m.mesh;
					Color[] c = mesh.colors;
					int i = 0;
					int l = c.Length;
					while(i < l)
					{
						var h = HSBColor.FromColor(c[i]);
						h.s *= 0.991f;
						h.b *= 0.991f;
						c[i] = HSBColor.ToColor(h);
						i++;
					}
					mesh.colors = c;
				}
				mat.SetFloat("_Alpha", mat.GetFloat("_Alpha") * 0.9f);
				yield return new WaitForEndOfFrame();
				passes++;
			}
		}

		ContinueRemovingCar();
	}

	/// <summary>
	/// Clears both effects, then either removes the car at once when no camera sees the chassis, or
	/// stops the wheels and runs the rise, jitter and shrink before the burst.
	/// </summary>
	private void ContinueRemovingCar()
	{
		ResetWheels();
		ResetHoverAndScatter();

		if(!_chasis.renderer.isVisible)
		{
			Destroy(_chasis.FindChild("PlayerMaker").gameObject);
			Destroy(_chasis.GetComponent<Collider2D>());
			RemoveCar();
		}
		else
		{
			int i = 0;
			int l = _wheels.Count;
			while(i < l)
			{
				_wheels[i].SetWheelSpeed(0);
				i++;
			}

			Destroy(_chasis.FindChild("PlayerMaker").gameObject);
			_rigidbody.isKinematic = true;
			Destroy(_chasis.GetComponent<Collider2D>());

			Sequence seq = new Sequence();
			CancelInvoke("PlayParticleEffect");

            //Setup the animation
		    NewAnimatedChasisPos = _chasis.position;
			_oldAnimatedChasisPos = _chasis.position;

			// Jitter of 10 yoyo loops of 0.05 s after a 1.9 s delay, covering 1.9–2.4 s. It runs
			// alongside the sequence: a 4-unit rise over 0–2 s, a pause to 2.3 s, then a shrink to
			// 2.9 s.
			HOTween.To(this, 0.05f, new TweenParms().Prop("NewAnimatedChasisPos", _chasis.position + Vector3.up * 4 + Vector3.right * 0.3f).Ease(EaseType.EaseInOutQuad)
                .Loops(10, LoopType.Yoyo).Delay(1.9f).OnUpdate(UpdateChasisPos));

            seq.Append(HOTween.To(this, 2f, new TweenParms().Prop("NewAnimatedChasisPos", _chasis.position + (Vector3.up * 4)).Ease(EaseType.EaseOutBack).OnUpdate(UpdateChasisPos)));//drop off the top of the screen

		    seq.AppendInterval(0.3f);
                
		    seq.Append(HOTween.To(_chasis, 0.6f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack)));//player shrinks and dissapears
                
		    seq.Play();

	    	// Fires as the shrink ends: 2 + 0.3 + 0.6 = 2.9 s.
	    	Invoke("PlayParticleEffect", 2.9f);
		}
    }

    /// <summary>
    /// Moves the chassis by -xOffset along world x, so a positive value moves it left.
    /// </summary>
    public void MoveChasisBackWithTerrain(float xOffset)
    {
        Vector3 dir = new Vector3(xOffset, 0, 0);

		_chasis.position -= dir;
    }

    /// <summary>
    /// Applies only the tween's change since the last update, so other movement of the chassis,
    /// such as MoveChasisBackWithTerrain, is kept.
    /// </summary>
    private void UpdateChasisPos()
    {
		Vector3 dir = NewAnimatedChasisPos - _oldAnimatedChasisPos;

		_chasis.position += dir;
		_oldAnimatedChasisPos = NewAnimatedChasisPos;
    }

    /// <summary>
    /// Maps the chassis position through terrain-camera screen space into UI-camera world space, so
    /// the burst, which lives in UI space, appears over the car. Without a TerrainCamera the car is
    /// removed at once, and the burst with it.
    /// </summary>
    private void PlayParticleEffect()
    {
        _deathEffect = Instantiate(Resources.Load("DeathSplosion")) as GameObject;

        Camera UICamera = GameObject.Find("UICamera").camera;
        //Set Particle system at the current car position
        //May seem strange, but sprites are 3d in this 2d world, so we need to convert from UI space to world space
        if(GameObject.Find("TerrainCamera") == null)
        {
            RemoveCar();
        }
        else
        {
            Camera terrainCamera = GameObject.Find("TerrainCamera").camera;
            Vector3 position = terrainCamera.WorldToScreenPoint(_chasis.position);
            
            position = UICamera.ScreenToWorldPoint(position);
            position.z = 0;
            
            _deathEffect.transform.position = position;
            _deathEffect.particleSystem.startColor = CarColor;
            
            _deathEffect.particleSystem.Play();
            
            //Destroy the game object once the particle system has played
            Invoke("RemoveCar", _deathEffect.particleSystem.duration * 10);
        }
    }

    /// <summary>
    /// Reaches GameEngine only if DestroyCar asked for the callback, then destroys the burst and
    /// the whole car.
    /// </summary>
    private void RemoveCar()
    {
        if(_useCallback)
            FindObjectOfType<GameEngine>().CarFinishedRemoving(_playerID);
        Destroy(_deathEffect);
        //Finally blow up the whole game object
        Destroy(gameObject);
    }

}
