/*
 * Holds the start and end parameters of one bevel cut as a protobuf contract. Tags 1 to 12 fix the
 * field order on the wire, so changing a tag breaks data that was already stored.
 */
using ProtoBuf;

namespace CAMData.CAMGeometry
{
    [ProtoContract]
    public class MBevelCutDefinition
    {
        [ProtoMember(1)] public double StartAngle { get; set; }
        [ProtoMember(2)] public double StartHeight { get; set; }
        /// <summary>
        /// Both azimuths start at double.MinValue rather than 0, so code that reads them must
        /// handle that value when no azimuth was set.
        /// </summary>
        [ProtoMember(3)] public double StartAzimuth { get; set; } = double.MinValue;
        [ProtoMember(4)] public double EndAngle { get; set; }
        [ProtoMember(5)] public double EndHeight { get; set; }
        [ProtoMember(6)] public double EndAzimuth { get; set; } = double.MinValue;
        [ProtoMember(7)] public double StartLIOLength { get; set; }
        [ProtoMember(8)] public double StartLIOAngle { get; set; }
        [ProtoMember(9)] public double StartLIODeltaLength { get; set; }
        [ProtoMember(10)] public double EndLIOLength { get; set; }
        [ProtoMember(11)] public double EndLIOAngle { get; set; }
        [ProtoMember(12)] public double EndLIODeltaLength { get; set; }
    }
}
