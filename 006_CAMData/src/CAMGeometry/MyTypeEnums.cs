/*
 * Declares the enums and interfaces that tag NC contours and trajectories: contour kinds, hole-cut
 * modes, piercing, tool compensation, tool state, type and technology. It also declares the
 * property contracts for contour elements and trajectory pieces. NCSegment implements both
 * INCTrajectory and INCContourElement, so one segment carries machining flags and bevel angles
 * together.
 */
using System.Collections.Generic;

namespace CAMData.CAMGeometry
{
    /// <summary>
    /// Flag values combine bitwise, and None is zero, so a value with no bits set means no
    /// attribute.
    /// </summary>
    [System.Flags]
    public enum ChamferAttribute
    {
        None = 0,
        MergeAdjacent = 0x0001,
    }
    //-----------------------------------------------------------------------------
    // TYPE DE CONTOURE
    public enum ContourType
    {
        External,
        Internal,
        Marking,
        OpenOpen,
        OpenClosed,
        CommonCut,
        HoleCut,
        FlyCut,
        Evt600,
        Evt610,
        MarkingReference,
        MarkingAera,
        Offset,
        LeadIn,
        LeadOut,
        Protection,
        Milling,
        Bending,
        Welding,
        Bevel,
        SheetContour,
        Preselection6,
        Preselection7,
        Preselection11,
        PReselection12,
        None
    }
    // TYPE DE COUPURE VIDE
    public enum HoleCutType
    {
        /// <summary>
        /// Undefined sits far outside the sequence Auto 0, NoCut 1, Force 2, AutoContour 3, so it
        /// never equals any of them.
        /// </summary>
        Undefined = 10000,
        Auto = 0,
        NoCut,
        Force,
        AutoContour
    }
    interface IMachining
    {
        byte Quality { get; set; }
        bool IsDone { get; set; }

    }
    // Paramètre me déplacement
    public interface INCContourElement
    {

        List<NCFunctionCall> FunctionCalls { get; set; }
        NCContour ParentContour { get; set; }
        /// <summary>
        /// NCSegment returns zero for both of these read-only measures.
        /// </summary>
        double Edge2Next { get; }
        double NextMvtLength { get; }
        NCCHMFAngles CHMFAngles { get; set; }

    }
    public interface INCTrajectory
    {
        ToolCorrection ToolCompensation { get; set; }
        byte Quality { get; set; }
        byte LeadInQuality { get; set; }
        bool ReverseCut { get; set; }
        bool IsCutted { get; set; }

        PiercingType PiercingType { get; set; }

        TrajectoryAttribute Attribute { get; set; }

    }
    /// <summary>
    /// NCSegment resets this to ptNone on every piece except the one that keeps the original start
    /// when it splits or cuts out a sub-curve.
    /// </summary>
    public enum PiercingType
    {
        ptNone = 0,
        ptStandard,
        ptNoPiercing,
        ptFlyCut
    };
    public enum TrajectoryAttribute
    {
        None = 0,
        LoopStart,
        LoopMiddle,
        LoopEnd,
        LeadInTriangle,
        LeadInHollow,
        LeadIn,
        LeadOut,
    }
    // Tool Comepnsation
    public enum ToolCorrection
    {
        /// <summary>
        /// tcNone is zero, so a newly created trajectory has no compensation until one is set.
        /// </summary>
        tcNone = 0,
        tcLeft,
        tcRight,
        tcUndefined,
    };

    // Tool etat
    public enum ToolState
    {
        tsOFF = 0,
        tsON
    }
    public enum ToolTypes
    {
        ttNone = 0,
        ttCutting,
        ttMarking,
        tt600,
        tt610
    }
    // Tool Technology
    public enum ToolTechnology
    {
        tteNone = 0,
        ttePlasma,
        tteGas,
        tteOther
    };
    public enum TrajectoryTypes
    {
        ttrTAV = 0,
        ttrCUT,
        ttrMARK
    };
}
