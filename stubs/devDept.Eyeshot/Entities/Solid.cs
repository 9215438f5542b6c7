// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>A solid: plain data holder; converting it needs the kernel.</summary>
    public class Solid : Entity
    {
        /// <summary>Tessellation needs the kernel: the mesh is empty.</summary>
        public Mesh ConvertToMesh(bool weld)
        {
            return new Mesh();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
