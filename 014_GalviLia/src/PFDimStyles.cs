using System;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using GalviLia.FileIO.Readers;
using devDept.Geometry;
using log4net;
using ACADColorMgr;


namespace GalviLia
{
    /// <summary>
    /// Enum to Store in which way the Arrows should be drawn
    /// </summary>
    public enum ArrowType
    {
        /// <summary>
        /// An arrow consisting of two short Lines on the start- and ending of the Dimension
        /// </summary>
        Classic = 0,
        /// <summary>
        /// Eyeshot generated a Triangle in the past. Currently there is no default triangle
        /// </summary>
        Triangle = 1,
        /// <summary>
        /// Same like triangle, but filled out.
        /// </summary>
        FilledTriangle = 2,
        /// <summary>
        /// Eyeshot generates a small little Dot (sometimes also called circle) in the past at the Start- and Ending tweak. This Dot has a Border around by default
        /// </summary>
        Dot = 3,
        /// <summary>
        /// Eyeshot generates a small Dot in the past. The Dot is filled out
        /// </summary>
        FilledDot = 4,
        /// <summary>
        /// Eyeshot generates small Ticks (Lines). There are shown in 45° way near the start- and ending tweak
        /// </summary>
        Tick = 5,
    }

    /// <summary>
    /// Enum to store the types for Tweak Placement (only newly added Dimensions can choose between those types)
    /// </summary>
    public enum LinearDimAlignType
    {
        /// <summary>
        /// Nothing will be chosen by the Dimension Generator
        /// </summary>
        Auto = 0,
        /// <summary>
        /// The Distance will be calculated by the Distance between 2 Points. Angles do not pay a role
        /// </summary>
        Aligned = 1,
        /// <summary>
        /// The Distance will be calculated horizontally for the drawing view only. Points can have different height so that it will take the distance on X-Axis.
        /// </summary>
        Horizontal = 2,
        /// <summary>
        /// The Distance will be calcualted vertically for the drawing view. Points on Y-Axis.
        /// </summary>
        Vertical = 3
    }

    /// <summary>
    /// Position of the Text on Teak Line
    /// </summary>
    public enum DimensionTextPosition
    {
        /// <summary>
        /// Default behaviour. Prints the Text in the middle of the Dim-Tweaks Line
        /// </summary>
        Centered = 0,
        /// <summary>
        /// In this mode the position of the text can be set. Default: Centered
        /// </summary>
        Free = 1,
        /// <summary>
        /// Text will be drawn below the Dim-Tweak Line
        /// </summary>
        LeftBelow = 2,
        /// <summary>
        /// Text will be drawn above the Dim-Tweak Line
        /// </summary>
        RightAbove = 3
    }
}
