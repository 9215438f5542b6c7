using devDept.Geometry;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Represent the selected edge between 2 surface and the angle between their normals
    /// </summary>
    public class SelectedEdge
    {
        public Segment2D nearestEdge;
        public Segment3D nearestEdge3d;
        // normal in nearest edge
        public Vector3D[] normals;
        // number of normals
        public int iNbNormals;
        // mesh depth direction
        public Vector3D mesh_depth_direction;
        // block name of edge
        public string parentBlockName;
        // object created name
        public string _ObjectCreatedName;
        // angle between normals
        public double _dAngle;

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectedEdge()
        {
            nearestEdge = new Segment2D();
            nearestEdge3d = new Segment3D();
            // Room for two normals, one per adjacent surface; iNbNormals says how many are set.
            normals = new Vector3D[2];
            iNbNormals = 0;
            mesh_depth_direction = new Vector3D();
            parentBlockName = "";
            _ObjectCreatedName = "";
            _dAngle = 0;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj"></param>
        public SelectedEdge(SelectedEdge obj)
        {
            // The copy has its own geometry objects, so changing it does not change the source; a
            // null member stays null.
            if (obj.nearestEdge != null)
                nearestEdge = obj.nearestEdge.Clone() as Segment2D;
            if (obj.nearestEdge3d != null)
                nearestEdge3d = obj.nearestEdge3d.Clone() as Segment3D;
            if (obj.normals != null)
                normals = obj.normals.Clone() as Vector3D[];
            iNbNormals = obj.iNbNormals;
            if (obj.mesh_depth_direction != null)
                mesh_depth_direction = obj.mesh_depth_direction.Clone() as Vector3D;
            parentBlockName = obj.parentBlockName;
            _ObjectCreatedName = obj._ObjectCreatedName;
            _dAngle = obj._dAngle;
        }
    }
}
