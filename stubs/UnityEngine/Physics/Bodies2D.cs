// Stand-in for Unity 4's 2D bodies, joints and physics materials: values held, forces change velocity by F/m*dt;
// no motion is simulated. Written for this project.
namespace UnityEngine
{
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool fixedAngle { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;

        bool asleep;

        public void Sleep() { asleep = true; }
        public bool IsSleeping() { return asleep; }

        // A force acts over one physics step, and wakes the body.
        public void AddForce(Vector2 force)
        {
            if (!isKinematic && mass > 0)
            {
                // Velocity changes at once in this stub, unlike Unity, which applies the force
                // during the next physics step; for example, force (10, 0) on mass 2 with
                // fixedDeltaTime 0.02 adds 0.1 to velocity.x.
                velocity += force / mass * Time.fixedDeltaTime;
                asleep = false;
            }
        }
    }

    public sealed class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D()
        {
        }

        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }

        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
    }

    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool collideConnected { get; set; }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }
    }

    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public float frequency { get; set; } = 1f;
        public float dampingRatio { get; set; }
    }

    public sealed class Collision2D
    {
        internal Collision2D(Collider2D other)
        {
            collider = other;
        }

        public Collider2D collider { get; private set; }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }
}
