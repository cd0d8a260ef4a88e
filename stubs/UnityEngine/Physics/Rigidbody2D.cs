// Stand-in for UnityEngine.Rigidbody2D (Unity engine): velocity, gravity and forces integrated each fixed step; no collision solver beyond reflecting off bouncy colliders.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private Vector2 velocityValue;
        private RigidbodyType2D bodyTypeValue = RigidbodyType2D.Dynamic;
        private float massValue = 1f;
        private Vector2 pendingForce;
        private bool hasPendingMove;
        private Vector2 pendingMovePosition;
        private bool sleeping;

        // Static bodies keep no velocity; a non-zero velocity wakes the body.
        public Vector2 velocity
        {
            get { return velocityValue; }
            set
            {
                if (bodyTypeValue == RigidbodyType2D.Static)
                {
                    return;
                }
                velocityValue = value;
                if (value.sqrMagnitude > 0f)
                {
                    sleeping = false;
                }
            }
        }

        public float gravityScale { get; set; } = 1f;

        public RigidbodyType2D bodyType
        {
            get { return bodyTypeValue; }
            set
            {
                bodyTypeValue = value;
                if (value == RigidbodyType2D.Static)
                {
                    velocityValue = Vector2.zero;
                    pendingForce = Vector2.zero;
                }
            }
        }

        // Off: the body does not move and its colliders vanish from queries and contacts.
        public bool simulated { get; set; } = true;

        public Vector2 position
        {
            get { return transform.position; }
            set
            {
                Vector3 current = transform.position;
                transform.position = new Vector3(value.x, value.y, current.z);
            }
        }

        // Reached during the next physics step, as in Unity.
        public void MovePosition(Vector2 position)
        {
            pendingMovePosition = position;
            hasPendingMove = true;
            sleeping = false;
        }

        // Force: F / mass * step added to the velocity at the next physics step; Impulse: F / mass added now. Dynamic bodies only.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyTypeValue != RigidbodyType2D.Dynamic)
            {
                return;
            }
            sleeping = false;
            if (mode == ForceMode2D.Impulse)
            {
                velocityValue += force / massValue;
            }
            else
            {
                pendingForce += force;
            }
        }

        // Like Box2D, a body put to sleep loses its velocity and pending forces.
        public void Sleep()
        {
            sleeping = true;
            velocityValue = Vector2.zero;
            pendingForce = Vector2.zero;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        // One physics step: gravity and forces for dynamic bodies, then the move by velocity (or to the MovePosition target).
        internal void Integrate(float step, Vector2 gravity)
        {
            if (!simulated || sleeping || bodyTypeValue == RigidbodyType2D.Static)
            {
                hasPendingMove = false;
                pendingForce = Vector2.zero;
                return;
            }
            if (bodyTypeValue == RigidbodyType2D.Dynamic)
            {
                velocityValue += gravity * gravityScale * step + pendingForce / massValue * step;
            }
            pendingForce = Vector2.zero;

            if (hasPendingMove)
            {
                hasPendingMove = false;
                position = pendingMovePosition;
            }
            else if (velocityValue.sqrMagnitude > 0f)
            {
                position += velocityValue * step;
            }
        }

        // A fresh copy starts at rest and awake, as a newly instantiated body does in Unity.
        internal override void OnCloned(Component source)
        {
            velocityValue = Vector2.zero;
            pendingForce = Vector2.zero;
            hasPendingMove = false;
            sleeping = false;
        }
    }
}
