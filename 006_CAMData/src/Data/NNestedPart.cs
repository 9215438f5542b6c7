/*
 * Holds one placed part: its database record, position, the sheet it sits on, the order detail and
 * part model it comes from, head settings and two zone numbers. Nothing is set here, so every
 * reference starts null and both zone numbers start at 0.
 */
using CAMData.CAMGeometry;
using CAMData.CAMTrajectory;
using CAMData.Data.Model;
using System.Collections.Generic;

namespace CAMData.Data
{
    public class NNestedPart
    {
        public TNestedPart DBNestedPart { get; set; }
        public string ID { get; set; }
        public NNestedSheet CurrentNestedSheet { get; set; }
        public NCPosition Position { get; set; }
        public TManufacturingOrderDetail ModelReference { get; set; }
        public TPart Model { get; set; }
        public NHeadsConfiguration Heads { get; set; }
        public int REPStartZone { get; set; }
        public int REPEndZone { get; set; }
        /// <summary>
        /// Declared without an access modifier, so these three lists are private to the class,
        /// unlike the public members above.
        /// </summary>
        List<TRBridgeDefinition> Bridges { get; set; }
        List<TRCommonCutDefinition> CommonCuts { get; set; }
        List<IMachining> Markings { get; set; }
    }

}
