/*
 * Groups the data for one bridge between two nested parts: the sheet, its ID, type and direction,
 * the two parts and contours it joins, the distance, the lead-in and lead-out angles, and the two
 * resulting trajectory contours.
 */
using System;

namespace CAMData.CAMTrajectory
{
    public class TRBridgeDefinition
    {
        //All member with Classname
        public Data.NNestedSheet CurrentNestedSheet { get; set; }
        public int ID { get; set; }
        public BridgeType Type { get; set; }
        public BridgeDirection Direction { get; set; }

        //All member with Classname
        public Data.NNestedPart Part1 { get; set; }
        public CAMGeometry.NCContour Contour1 { get; set; }
        public Data.NNestedPart Part2 { get; set; }
        public CAMGeometry.NCContour Contour2 { get; set; }
        public double Distance { get; set; }
        public double LIAngle { get; set; }
        public double LOAngle { get; set; }
        public CAMGeometry.NCContour Trajectory1 { get; set; }
        public CAMGeometry.NCContour Trajectory2 { get; set; }
    }
}
