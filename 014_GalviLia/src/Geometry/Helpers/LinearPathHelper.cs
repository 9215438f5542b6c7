/*
 * Turns a LinearPath into a CompositeCurve built from its Line segments, so it can join other
 * ICurve lists. A null path, or one yielding no lines, gives null. The composite takes over the
 * path's layer name, color, line weight and line type name, with its color, weight and type
 * methods set to byLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.Data;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace GalviLia.Geometry.Helpers
{
    public class LinearPathHelper
    {
        public static CompositeCurve ConvertToCompositeCurve(LinearPath LP)
        {
            CompositeCurve outputCC = null;
            if (LP != null)
            {
                List<Line> LineList = LP.ConvertToLines().ToList();
                if (LineList != null && LineList.Count() > 0)
                {
                    List<ICurve> CurveList = new List<ICurve>();
                    CurveList.AddRange(LineList); //forced to be an Icurve list...
                    outputCC = new CompositeCurve(CurveList, false);

                    outputCC.ColorMethod = colorMethodType.byLayer;
                    outputCC.LineWeightMethod = colorMethodType.byLayer;
                    outputCC.LineTypeMethod = colorMethodType.byLayer;
                    outputCC.LayerName = LP.LayerName;
                    outputCC.Color = LP.Color;
                    outputCC.LineWeight = LP.LineWeight;
                    outputCC.LineTypeName = LP.LineTypeName;
                }
            }
            return outputCC;
        }
    }
}
