using ProtoBuf;

namespace CAMData.CAMGeometry
{
    [ProtoContract]
    public class NCPosition
    {
        /// <summary>
        /// Only the protobuf tags matter on the wire; renumbering them breaks data already stored.
        /// </summary>
        [ProtoMember(1)] public double Tx{ get; set; }                                   // translation in X axis
        [ProtoMember(2)] public double Ty { get; set; }                                  // translation in Y axis
        [ProtoMember(3)] public double Sx { get; set; }                                   // scale in X axis
        [ProtoMember(4)] public double Sy { get; set; }                                   // scale in Y axis
        [ProtoMember(5)] public double Angle { get; set; }
    }
}
