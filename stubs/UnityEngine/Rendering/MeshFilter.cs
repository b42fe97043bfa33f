// Stand-in for Unity 4's MeshFilter: sharedMesh, and .mesh that makes the mesh this filter's own copy (a new empty one when none). Written for this project.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                {
                    mesh = new Mesh();
                }
                else if (sharedMesh.owner != this)
                {
                    Mesh copy = (Mesh)sharedMesh.CloneObject();
                    copy.name = sharedMesh.name + " Instance";
                    copy.owner = this;
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                if (value != null)
                {
                    value.owner = this;
                }
            }
        }
    }
}
