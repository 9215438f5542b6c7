/*
 * Describes a chamfer between two points as three bevel cuts (up, vertical and down) plus its
 * attributes, all serialized by protobuf.
 */
using ProtoBuf;
using devDept.Geometry;

namespace CAMData.CAMGeometry
{
    [ProtoContract]
    public class MChamferDefinition
    {
        [ProtoMember(1, AsReference = true)] public Point3D StartPoint { get; set; }
        [ProtoMember(2, AsReference = true)] public Point3D EndPoint { get; set; }
        /// <summary>
        /// Each cut starts as a new MBevelCutDefinition, so all three are non-null after
        /// construction. AsReference makes protobuf keep one shared instance as one.
        /// </summary>
        [ProtoMember(3, AsReference = true)] public MBevelCutDefinition UpCut { get; set; } = new MBevelCutDefinition();
        [ProtoMember(4, AsReference = true)] public MBevelCutDefinition VerticalCut { get; set; } = new MBevelCutDefinition();
        [ProtoMember(5, AsReference = true)] public MBevelCutDefinition DownCut { get; set; } = new MBevelCutDefinition();
        [ProtoMember(6)] public ChamferAttribute Attributes { get; set; }
    }
}
