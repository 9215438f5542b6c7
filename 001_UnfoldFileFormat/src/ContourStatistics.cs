using System;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Entities = devDept.Eyeshot.Entities;


namespace UnfoldFileFormat
{
	/// <summary>
	/// Statistics obtenus sur un contour
	/// </summary>
	public class ContourStatistics
	{
        //----------------------------------------------------------------------
        /// <summary>	
        /// Longueur du contour
        /// </summary>
        public double _dLength;
        //----------------------------------------------------------------------
        /// <summary>	
        /// Nombre de lignes
        /// </summary>
        public int _iNbLines;
        /// <summary>
        /// Each counter holds the number of primitives of that exact runtime type found in the
        /// contour's curve list.
        /// </summary>
        public int _iNbCircles;
        public int _iNbArcs;
        public int _iNbCurves;
        //----------------------------------------------------------------------
        /// <summary>
        /// Calcul de la longueur et du nombre de primitives par type du contour
        /// </summary>
        /// <param name="cc">Contour à analyser</param>
        public ContourStatistics(CompositeCurve cc)
		{
			if (cc != null)
			{
				// Without a contour the length and all counters keep their default of zero.
				this._dLength = cc.Length();

				this._iNbLines = 0;
				this._iNbCircles = 0;
				this._iNbArcs = 0;
				this._iNbCurves = 0;

				foreach (ICurve curve in cc.CurveList)
				{
					// Types are matched by short class name, so subclasses or other curve types
					// fall into no counter while their length still counts in the total.
					if (curve.GetType().Name == "Line")
						this._iNbLines++;

					else if (curve.GetType().Name == "Circle")
						this._iNbCircles++;

					else if (curve.GetType().Name == "Arc")
						this._iNbArcs++;

					else if (curve.GetType().Name == "Curve")
						this._iNbCurves++;
				}
			}
		}

        //----------------------------------------------------------------------
        /// <summary>	
        /// Determine si les 2 stats sont similaires ou non
        /// </summary>
        /// <param name="candidate">Statistiques à comparer</param>
		public bool AreSimilar(ContourStatistics candidate)
		{
			bool bAreSimilar = false;
			if(candidate != null)
			{
				// The tolerance comes from the user settings, not from the processing tolerance
				// passed to the extractors.
				double dDelta = UnfoldSettings.UserMode._dTolerance;

				// Strict comparison: with a tolerance of 0.1, lengths 10.0 and 10.1 are not
				// similar, while 10.0 and 10.05 are.
				bool bLength = Math.Abs(this._dLength - candidate._dLength) < dDelta;

				bool bArcs = this._iNbArcs == candidate._iNbArcs;
				bool bCircles = this._iNbCircles == candidate._iNbCircles;
				bool bCurves = this._iNbCurves == candidate._iNbCurves;
				bool bLines = this._iNbLines == candidate._iNbLines;

				// Similar only when the length is within tolerance and all four counts are equal;
				// a null candidate is never similar.
				if(bLength)
				{
					if(bArcs)
					{
						if (bCircles)
						{
							if (bCurves)
							{
								if (bLines)
								{
									 bAreSimilar = true;
								}
							}
						}
					}
				}


			}

			return bAreSimilar;
		}
	}
}
