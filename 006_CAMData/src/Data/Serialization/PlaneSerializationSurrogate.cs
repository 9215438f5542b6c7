using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProtoBuf;

namespace CAMData.Data.Serialization
{
    /// <summary>
    /// For some reason, eyeshot classes do not auto-serialize, unlike a lot of other default classes.. doing this to try and get it to work
    /// </summary>
    [ProtoContract]
    class PlaneSerializationSurrogate
    {
        [ProtoMember(1)]
        public Point3D Origin { get; set; }
        [ProtoMember(2)]
        public Vector3D AxisX { get; set; }
        [ProtoMember(3)]
        public Vector3D AxisY { get; set; }

        /// <summary>
        /// Parameterless constructor used by protobuf-net when reading.
        /// </summary>
        PlaneSerializationSurrogate()
        {
        }

        /// <summary>
        /// Private constructor, so instances come only from the implicit conversion from Plane.
        /// </summary>
        PlaneSerializationSurrogate(Point3D refOrigin, Vector3D vectX, Vector3D vectY)
        {
            this.Origin = refOrigin;
            this.AxisX = vectX;
            this.AxisY = vectY;
        }

        /// <summary>
        /// Passes null through, so a null Plane serializes as an absent member.
        /// </summary>
        public static implicit operator PlaneSerializationSurrogate(Plane p)
        {
            if (p != null)
                return new PlaneSerializationSurrogate(p.Origin, p.AxisX, p.AxisY);
            return null;
        }

        /// <summary>
        /// protobuf-net calls this when reading, rebuilding the Plane from its origin and two axes.
        /// </summary>
        public static implicit operator Plane(PlaneSerializationSurrogate ps)
        {
            if (ps != null)
                return new Plane(ps.Origin, ps.AxisX, ps.AxisY);
            return null;
        }
    }

}
