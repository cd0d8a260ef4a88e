// Stand-in for UnityEngine.PhysicsMaterial2D (Unity engine): the bounciness a collider gives its collisions.
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }

        public float bounciness { get; set; }
    }
}
