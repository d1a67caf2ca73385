// Stand-in for the Unity engine: colliders with world bounds (AABB) from their transform, and rigid bodies moved by the fixed step.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // World AABB of a local box: its eight corners through the transform.
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        private bool fitted;
        private Vector3 m_Center;
        private Vector3 m_Size;

        // A new box fits the object's mesh, as the engine does when the collider is added.
        private void Fit()
        {
            if (fitted) return;
            fitted = true;
            var filter = GetComponent<MeshFilter>();
            Mesh mesh = filter ? filter.sharedMesh : null;
            m_Center = mesh ? mesh.bounds.center : Vector3.zero;
            m_Size = mesh ? mesh.bounds.size : Vector3.one;
        }

        public Vector3 center
        {
            get { Fit(); return m_Center; }
            set { Fit(); m_Center = value; }
        }

        public Vector3 size
        {
            get { Fit(); return m_Size; }
            set { Fit(); m_Size = value; }
        }

        public override Bounds bounds
        {
            get { return WorldBox(transform, center, size); }
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh mesh;
        public bool convex;

        public Mesh sharedMesh
        {
            get
            {
                if (!mesh)
                {
                    var filter = GetComponent<MeshFilter>();
                    if (filter) mesh = filter.sharedMesh;
                }
                return mesh;
            }
            set { mesh = value; }
        }

        public override Bounds bounds
        {
            get
            {
                Mesh m = sharedMesh;
                return m ? WorldBox(transform, m.bounds.center, m.bounds.size) : base.bounds;
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        private Vector3 acceleration;

        /// <summary>
        /// No mass is applied in this stub: Force adds like Acceleration, and every other mode adds
        /// straight to velocity as VelocityChange would. Unity divides Force and Impulse by the
        /// body's mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force:
                case ForceMode.Acceleration: acceleration += force; break;
                default: velocity += force; break;
            }
        }

        /// <summary>
        /// Bodies here move only by gravity and added forces, with no drag and no collision
        /// response, unlike Unity's physics solver.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic)
            {
                acceleration = Vector3.zero;
                return;
            }
            velocity += ((useGravity ? Physics.gravity : Vector3.zero) + acceleration) * dt;
            acceleration = Vector3.zero;
            transform.position += velocity * dt;
        }
    }
}
