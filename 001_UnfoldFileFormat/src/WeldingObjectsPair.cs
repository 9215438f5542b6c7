/*
 * Builds weld bead solids along the line where two selected faces of two block instances meet. The
 * constructor copies the block names and the default thickness, length and spacing from
 * WeldingSettings, then calls Process. Process reads each block's sheet thickness from AIManager
 * stats, derives an allowed bead thickness range and corrects the requested thickness. It then
 * moves both faces into world coordinates and intersects them. Each intersection curve becomes one
 * or more ruled Brep beads, split into stitches by length and spacing. The intersections stay in
 * _lwi so that Update can rebuild the curves and parts later without the face selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;

using UnfoldSettings;
using ZalnoBex;
using UnfoldFileFormat.AI;

namespace UnfoldFileFormat
{
	// ----------------------------------------------------------------------------------
	public class WeldingObjectsPair
	{
		private double  _dTolerance = UnfoldSettings.UserMode._dTolerance;
		string _sBlockName1, _sEntityData1;
		string _sBlockName2, _sEntityData2;
		int _iFace1, _iFace2;
		/// <summary>
		/// Curves that each built bead follows: stitch segments when splitting happens, otherwise
		/// whole intersection curves; GetWeldingLength sums these.
		/// </summary>
		List<ICurve> _lWeldingCurves;
		List<Brep> _lWeldingParts;
		/// <summary>
		/// Face intersections with their two reference planes, kept from the last Process so Update
		/// can rebuild from them.
		/// </summary>
		List<WeldingIntersection> _lwi;
		public double _dWeldingThickness;
		/// <summary>
		/// Allowed bead thickness range set by ComputeWeldingThicknessBoundaries and read by
		/// CheckWeldingThickness; both stay 0 until Process runs with stats for both blocks.
		/// </summary>
		double _dWeldingThicknessMin, _dWeldingThicknessMax;
		public double _dWeldingLength;
		public double _dWeldingSpacing;
		string _sUserInfo;
		public List<string> _lWarnings;

		WeldingCreationType _CreationType;

		public string BlockName1
		{
			get { return _sBlockName1; }
			set { _sBlockName1 = value; }
		}

		public string BlockName2
		{
			get { return _sBlockName2; }
			set { _sBlockName2 = value; }
		}

		public string EntityData1
		{
			get { return _sEntityData1; }
			set { _sEntityData1 = value; }
		}

		public string EntityData2
		{
			get { return _sEntityData2; }
			set { _sEntityData2 = value; }
		}

		public int Face1
		{
			get		{ return _iFace1;  }
			set		{ _iFace1 = value; }
		}

		public int Face2
		{
			get		{   return _iFace2;  }
			set		{   _iFace2 = value; }
		}

	//------------------------------------
		public List<Brep> WeldingParts
		{
			get { return _lWeldingParts; }
		}

	//------------------------------------
		public List<ICurve> WeldingCurves
		{
			get { return _lWeldingCurves; }
		}

	//------------------------------------
		public string GetWeldingBlockName()
		{
			// The name depends only on the thickness, so pairs with the same thickness get the
			// same name.
			return "Welding " + _dWeldingThickness;
		}

	//------------------------------------
		public string GetInfos()
		{
			// _sUserInfo stays null until Process finds stats for both blocks; string
			// concatenation treats null as empty.
			string sRes = _sUserInfo;

			foreach( string s in _lWarnings )
				sRes += "\n" + s;

			return sRes;
		}

		//------------------------------------
		public double GetWeldingLength()
		{
			// Only welded stitches are summed, not the gaps between them. For example, stitches of
			// 30, 30 and 20 give 80.0, rounded to one decimal.
			double dWeldingLength = 0.0;

			foreach( var iCurve in _lWeldingCurves )
				dWeldingLength += iCurve.Length();

			return Math.Round( dWeldingLength, 1 );
		}

	//-------------------------------------------------------------
		public WeldingObjectsPair()
		{
			// Face indexes of -1 mark that no face is selected yet; _dWeldingThicknessMin/Max and
			// _sUserInfo keep their defaults.
			_sBlockName1            = null;
			_sBlockName2            = null;
			_sEntityData1           = null;
			_sEntityData2           = null;
			_iFace1                 = -1;
			_iFace2                 = -1;
			_lWeldingCurves         = new List<ICurve>();
			_lWeldingParts          = new List<Brep>();
			_lwi                    = new List<WeldingIntersection>();
			_dWeldingThickness      = 0.0;
			_dWeldingLength         = 0.0;
			_dWeldingSpacing        = 0.0;
			_lWarnings              = new List<string>();
			_CreationType           = WeldingCreationType.MANUAL;
		}

	//---------------------------------------------------------------------------------
		public WeldingObjectsPair( WeldingfaceSelection wfs1, WeldingfaceSelection wfs2, Model viewport, WeldingCreationType creationType = WeldingCreationType.MANUAL )
		{
			// When either selection is null, no field is set here (the lists stay null) and
			// Process is not run.
			if( wfs1 != null && wfs2 != null )
			{
				var p1 = wfs1._parent;

				var p2 = wfs2._parent;

				_sBlockName1            = p1.BlockName;
				_sBlockName2            = p2.BlockName;
				_sEntityData1           = p1.EntityData as string;
				_sEntityData2           = p2.EntityData as string;
				_lWeldingCurves         = new List<ICurve>();
				_lWeldingParts          = new List<Brep>();
				_lwi                    = new List<WeldingIntersection>();
				_dWeldingThickness      = WeldingSettings._dWeldingThickness;
				_dWeldingLength         = WeldingSettings._dWeldingLength;
				_dWeldingSpacing        = WeldingSettings._dWeldingSpacing;
				_lWarnings              = new List<string>();
				_CreationType           = creationType;

				Process( wfs1, wfs2, viewport, false );
			}
		}

	//---------------------------------------------------------------------------------
		public void Process( WeldingfaceSelection wfs1, WeldingfaceSelection wfs2, Model viewport, bool bInitFromQLU )
		{
			// Stats are looked up by the base of each block name; if either lookup returns null,
			// Process leaves the pair with no faces, curves or parts.
			var data1 = AIManager.GetStats( StringProcess.GetBase(  _sBlockName1  ), true );
			var data2 = AIManager.GetStats( StringProcess.GetBase(  _sBlockName2  ), true );

			var p1 = wfs1._parent;

			var p2 = wfs2._parent;

			if( data1 != null && data2 != null )
			{
				double dSheetThickness1 = data1._dSheetThickness;
				double dSheetThickness2 = data2._dSheetThickness;
				ComputeWeldingThicknessBoundaries( dSheetThickness1, dSheetThickness2 );

				// CheckWeldingThickness clears _lWarnings first, so a thin-sheet warning added
				// just above survives only when the thickness is 0 and the check is skipped. An
				// out-of-range request is replaced by the upper bound: for example, 3 with bounds
				// [1.0, 2.0] becomes 2.0.
				if( _dWeldingThickness == 0.0 || CheckWeldingThickness() == false )
					_dWeldingThickness = _dWeldingThicknessMax;

				_sUserInfo = string.Format( LocalizationResources.Welding_UserInfos1, "\n", dSheetThickness1, "\n", dSheetThickness2 );

			//--------------------------------------------------
				_iFace1 = wfs1._iFace;
				_iFace2 = wfs2._iFace;

				// Both faces must be in the same world coordinates before they are intersected, so
				// each parent's full block transformation is applied.
				var fullTrans1 = MathUtils.GetFullTransformation( p1, viewport.Entities.ToArray(), viewport.Blocks, true );
				var fullTrans2 = MathUtils.GetFullTransformation( p2, viewport.Entities.ToArray(), viewport.Blocks, true );
				ComputeIntersectionByFace( wfs1, wfs2, fullTrans1, fullTrans2, bInitFromQLU );
			}
		}

		//------------------------------------
		public void Update( Model viewport )
		{
			// Rebuilds from _lwi with the current thickness, length and spacing. Process must have
			// run first; otherwise _lwi is empty and nothing is built.
			_lWeldingCurves.Clear();

			_lWeldingParts.Clear();
			ComputeIntersectionByFaceSub( false );
		}

	//-------------------------------------------
		void ComputeIntersectionByFace( WeldingfaceSelection wfs1, WeldingfaceSelection wfs2, Transformation fullTrans1, Transformation fullTrans2, bool bInitFromQLU  )
		{
			Brep.Face f1 = wfs1._solid.Faces[wfs1._iFace];
			Brep.Face f2 = wfs2._solid.Faces[wfs2._iFace];

			CustomEntity surf1 = CustomLib3D.ConvertFaceToSurface( f1, wfs1._solid, false, false );
			CustomEntity surf2 = CustomLib3D.ConvertFaceToSurface( f2, wfs2._solid, false, false );

			// A face with Sense false runs against its surface normal. Flipping the plane makes
			// AxisZ follow the face, and BuildWeldingSub offsets the bead along that axis.
			if( f1.Sense == false && surf1 != null && surf1.PlanarPlane!= null )
				surf1.PlanarPlane.Flip();

			if( f2.Sense == false && surf2 != null && surf2.PlanarPlane != null )
				surf2.PlanarPlane.Flip();

			if( surf1 != null && surf2 != null )
			{
				surf1.TransformBy( fullTrans1 );
				surf2.TransformBy( fullTrans2 );

				_lwi = ComputeIntersection( surf1, surf2 );
				ComputeIntersectionByFaceSub( bInitFromQLU );
			}
		}

	//-------------------------------------------
		void ComputeIntersectionByFaceSub( bool bInitFromQLU  )
		{
			if( _lwi != null && _lwi.Count > 0 )
			{
				// Rebuilds one part for each curve already in _lWeldingCurves, using only the
				// planes of the first intersection and applying no length or spacing split.
				if( bInitFromQLU == true )
				{
					WeldingIntersection wi = _lwi[0];

					foreach( ICurve it in _lWeldingCurves )
					{
						Brep b = BuildWeldingSub( it, wi._plane1, wi._plane2, _dWeldingThickness );
						_lWeldingParts.Add( b );
					}
				}
				else
				{
					foreach( WeldingIntersection wi in _lwi )
					{
						// Curves no longer than the tolerance are skipped.
						if( wi._curve.Length() > UserMode._dTolerance  )
						{
							// BuildWeldingSub accepts only Line and Arc, so a CompositeCurve is
							// split into its member curves here; otherwise it would produce no
							// bead.
							if( wi._curve.GetType().Name == "CompositeCurve" )
							{
								var subcurves = wi._curve as CompositeCurve;

								foreach( ICurve subcurve in subcurves.CurveList )
								{
									List<Brep> lb = BuildWelding( subcurve, wi._plane1, wi._plane2, _dWeldingThickness );
									_lWeldingParts.AddRange( lb );
								}
							}
							else
							{
								List<Brep> lb = BuildWelding( wi._curve, wi._plane1, wi._plane2, _dWeldingThickness );
								_lWeldingParts.AddRange( lb );
							}
						}
					}
				}
			}
		}

	//-------------------------------------------
		List<WeldingIntersection> ComputeIntersection( CustomEntity surf1, CustomEntity surf2 )
		{
			List<WeldingIntersection> lResult = new List<WeldingIntersection>();

			if( surf1		!= null && surf2	 != null &&
				surf1.ExtEdges != null && surf2.ExtEdges != null  )
			{
				var lInters_undef = surf1.Intersection( surf2 );

				foreach( var eInter in lInters_undef )
				{
					// Intersections shorter than WeldingSettings' minimum welding length are
					// dropped.
					if( eInter.Length() >= WeldingSettings._dWeldingConfig_MinWeldingLength )
					{
						if( surf1.PlanarPlane != null && surf2.PlanarPlane != null )
						{
							lResult.Add( new WeldingIntersection(surf1.PlanarPlane, surf2.PlanarPlane, eInter ) );
						}
						else
						{
							var plane1 = surf1.PlanarPlane;
							var plane2 = surf2.PlanarPlane;
							var inter_vector = new Vector3D( eInter.StartPoint, eInter.EndPoint );

							// For a cylinder meeting a plane, the missing plane passes through the
							// intersection start, and its normal is the cross product of the
							// start-to-end chord and the planar face normal. If neither case
							// applies, one plane stays null, and BuildWelding builds nothing for
							// that intersection.
							if( plane1 == null && surf1.IsCylindrical && surf2.IsPlanar )
							{
								Vector3D vNormal = Vector3D.Cross( inter_vector, surf2.PlanarPlane.AxisZ  );
								plane1 = new Plane( eInter.StartPoint, vNormal );
							}
							else
							{
								if( plane2 == null && surf2.IsCylindrical && surf1.IsPlanar )
								{
									Vector3D vNormal = Vector3D.Cross( inter_vector, surf1.PlanarPlane.AxisZ  );
									plane2 = new Plane( eInter.StartPoint, vNormal );
								}
							}

							lResult.Add( new WeldingIntersection(plane1, plane2, eInter ) );
						}
					}
				}
			}

			return lResult;
		}

	//-------------------------------------------
		void ComputeWeldingThicknessBoundaries( double dSheetThickness1, double dSheetThickness2 )
		{
			double dTolerance	= UserMode._dTolerance;
			
			// The lower bound grows with the thicker sheet (square root), and the upper bound is
			// 0.7 times the thinner sheet. Example: sheets 3 and 3 give min (int)(2*1.732-0.5)/2 =
			// 1.0 and max (int)(2*2.1+0.5)/2 = 2.0. Sheets 2 and 5 give min (int)(3.972)/2 = 1.5
			// and max (int)(3.3)/2 = 1.5.
			double dSheetThicknessMin = dSheetThickness1 < dSheetThickness2 ? dSheetThickness1 : dSheetThickness2;
			double dSheetThicknessMax = dSheetThickness1 < dSheetThickness2 ? dSheetThickness2 : dSheetThickness1;

			if( (dSheetThicknessMin+dTolerance) < WeldingSettings._dWeldingConfig_MinSheetThickness )
				_lWarnings.Add( "Too small sheet thickness to perform welding" );

			_dWeldingThicknessMin = Math.Sqrt( dSheetThicknessMax );
			_dWeldingThicknessMin = (int)( 2 * _dWeldingThicknessMin - 0.5 ) / 2.0; // Par pas de 0.5

			_dWeldingThicknessMax = dSheetThicknessMin * 0.7;
			_dWeldingThicknessMax = (int)( 2 * _dWeldingThicknessMax + 0.5 ) / 2.0;

			// Both bounds are raised to the configured minimum bead thickness. If the upper bound
			// still falls below the lower one, the lower bound is pulled down so the range is
			// never inverted.
			if( _dWeldingThicknessMin < WeldingSettings._dWeldingConfig_MinWeldingThickness )
				_dWeldingThicknessMin = WeldingSettings._dWeldingConfig_MinWeldingThickness;
			if( _dWeldingThicknessMax < WeldingSettings._dWeldingConfig_MinWeldingThickness )
				_dWeldingThicknessMax = WeldingSettings._dWeldingConfig_MinWeldingThickness;
			if( _dWeldingThicknessMax < _dWeldingThicknessMin )
				_dWeldingThicknessMin = _dWeldingThicknessMax;
		}

	//-------------------------------------------
		public bool CheckWeldingThickness()
		{
			// Clears all earlier warnings, including ones from ComputeWeldingThicknessBoundaries,
			// and leaves at most one thickness warning.
			bool bRes = true;
			_lWarnings.Clear();

			if( _dWeldingThickness < _dWeldingThicknessMin )
			{
                _lWarnings.Add( "Epaisseur du cordon de soudure trop petite" );

				bRes = false;
			}
			else
			if( _dWeldingThickness > _dWeldingThicknessMax )
			{
                _lWarnings.Add( "Epaisseur du cordon de soudure trop grande" );
				bRes = false;
			}

			return bRes;
		}

	//-------------------------------------------------------
		double ComputeWeldingJoinLength( double dLength, double dWeldingThickness )
		{
			double dResult = 0.0;
			double dMinSize = 3.0;
			double dLoiSize = 2.0;
			double dMaxSize = 6.0 * dWeldingThickness;

			if( dLength >= dMinSize && dLength > dMaxSize && dLength < dLoiSize )
				dResult = dLength;

			return dResult;
		}

	//-------------------------------------------
		public static Brep BuildWelding( ICurve curveInter, Plane plane, double dWeldingThickness )
		{
			Brep bWelding = null;
			// cos(45°) gives a section size of thickness times √2; for example, thickness 3 gives
			// about 4.243.
			double sectionSize = dWeldingThickness / Math.Cos( Math.PI / 4 );

			var vShift = (plane.AxisZ.Clone() as Vector3D );
			// The first curve is offset inside the plane, using AxisZ as the offset plane normal.
			// The original curve is lifted by the section size along AxisZ, and the offset curve
			// is lifted by 0.2. Two ruled surfaces between these pairs are then joined into the
			// bead.
			var curve = curveInter.Offset( sectionSize, vShift, UserMode._dTolerance, false ).FirstOrDefault();

			var curveOut = (curveInter as Entity).Clone() as Entity;
			var vTranslate = (vShift.Clone() as Vector3D );
			vTranslate.Length = sectionSize;
			curveOut.Translate( vTranslate );

			var curveOutOut = curveOut as ICurve;
			curveOut = (curve as Entity).Clone() as Entity;
			vTranslate = (vShift.Clone() as Vector3D );
			vTranslate.Length = 0.2;
			curveOut.Translate( vTranslate );

			var curveOutOutOut = curveOut as ICurve;

			Surface s1 = Surface.Ruled( curveInter, curveOutOut );
			Surface s2 =  Surface.Ruled( curve, curveOutOutOut );

			bWelding = Brep.Ruled( s1, s2, 0.001 );

			return bWelding;
		}

	//--------------------------------
		public List<Brep> BuildWelding( ICurve curveInter0, Plane plane1, Plane plane2, double dWeldingThickness )
		{
			List<Brep> lbWeldingResultat = new List<Brep>();

			if( plane1 != null && plane2 != null && curveInter0 != null )
			{
				double dTolerance = UserMode._dTolerance;

				double dCurveInter0Length = curveInter0.Length();
				// Without stitch settings, or when the curve is shorter than one stitch, the whole
				// curve becomes a single bead.
				if( (_dWeldingLength == 0.0 && _dWeldingSpacing == 0.0) || dCurveInter0Length < _dWeldingLength )
				{
					Brep bWelding = BuildWeldingSub( curveInter0, plane1, plane2, dWeldingThickness );
					if( bWelding != null )
					{
						_lWeldingCurves.Add( curveInter0 );
						lbWeldingResultat.Add( bWelding );
					}
				}
				else
				{
					if( _dWeldingLength > 0.0 )
					{
						// Walks along the curve by arc length: each step takes one stitch (or the
						// shorter remainder), then skips the spacing. Example: length 100, stitch
						// 30, spacing 10 gives [0,30], [40,70] and [80,100]. The loop stops once
						// what remains is within tolerance, so no near-zero piece is built.
						for( double dCurrentPoint = 0.0; dCurrentPoint < dCurveInter0Length - dTolerance; /*No incrementation*/ )
						{
							double dLengthToCompute = (dCurveInter0Length - dCurrentPoint) > _dWeldingLength ? _dWeldingLength : (dCurveInter0Length - dCurrentPoint);

							double dCurrentParam = 0.0, dNextParam = 0.0;
							curveInter0.GetParamFromLength( dCurrentPoint, ref dCurrentParam );
							dCurrentPoint += dLengthToCompute;
							curveInter0.GetParamFromLength( dCurrentPoint, ref dNextParam );

							ICurve curveInter;
							curveInter0.SubCurve( dCurrentParam, dNextParam, out curveInter );

							Brep bWelding = BuildWeldingSub( curveInter, plane1, plane2, dWeldingThickness );

							// Failed beads are left out, and so are their curves, so
							// _lWeldingCurves and the returned parts stay matched.
							if( bWelding != null )
							{
								_lWeldingCurves.Add( curveInter );
								lbWeldingResultat.Add( bWelding );
							}

							dCurrentPoint += _dWeldingSpacing;
						}
					}
				}
			}

			return lbWeldingResultat;
			}

	//-------------------------------------------
		public static Brep BuildWeldingSub( ICurve curveInter0, Plane plane1, Plane plane2, double dWeldingThickness )
		{
			Brep bWelding = null;
			if( plane1 != null && plane2 != null )
			{
				ICurve curveInter;
				ICurve curveUp, curveDown;
				ICurve curveDownOUT;

				var typename = curveInter0.GetType().Name;

			//--------------------------------------
				if( typename == "Line" )
				{
					var v1 = (plane1.AxisZ.Clone() as Vector3D );
					var v2 = (plane2.AxisZ.Clone() as Vector3D );

					// Coincident planes: four parallel copies of the line are made. One is lifted
					// by the thickness along the normal, and two are shifted sideways in the plane
					// by ±thickness (tan 45° is 1). The sideways shift uses the cross product of
					// the line direction and the normal. The fourth copy is one of the side copies
					// dropped 0.2 back along the normal.
					if( CustomLib3D.AreCoincident( plane1, plane2 ) == true )
					{
						// Right point
						var curveInterOut = (curveInter0 as Entity).Clone() as Entity;
						var vTemp = (v1.Clone() as Vector3D );
						vTemp.Length = dWeldingThickness;
						curveInterOut.Translate( vTemp );
						var curveInterOutOut = curveInterOut as ICurve;

						// Rigth - left point
						double sectionSize = dWeldingThickness / Math.Tan( Math.PI / 4.0 );

						var vectInter = new Vector3D( curveInter0.StartPoint, curveInter0.EndPoint );
						var vNormal = Vector3D.Cross( vectInter, v1 );

						// Rigth - left point
						var resultP10 = (curveInter0 as Entity).Clone() as Entity;
						var vTemp1 = (vNormal.Clone() as Vector3D );
						vTemp1.Length = sectionSize;
						resultP10.Translate( vTemp1 );
						var resultP1 = resultP10 as ICurve;

						// Left point
						var resultP20 = (curveInter0 as Entity).Clone() as Entity;
						var vTemp2 = -1.0 * vNormal;
						vTemp2.Length = sectionSize;
						resultP20.Translate( vTemp2 );
						var resultP2 = resultP20 as ICurve;

						// Up point
						var resultP30 = (resultP1 as Entity).Clone() as Entity;
						var vTemp3 = -1.0 * v1;
						vTemp3.Length = 0.2;
						resultP30.Translate( vTemp3 );
						var resultP3 = resultP30 as ICurve;

						curveInter = curveInterOutOut;
						curveUp = resultP1;
						curveDown = resultP2;
						curveDownOUT = resultP3;
					}
					else
					{
						curveInter = (curveInter0 as Entity).Clone() as ICurve;

						// Right point
						double sectionSize = dWeldingThickness / Math.Cos( Math.PI / 4.0 );

						var curveInterOut = (curveInter as Entity).Clone() as Entity;
						var vTemp = (v1.Clone() as Vector3D );
						vTemp.Length = sectionSize;
						curveInterOut.Translate( vTemp );
						var curveInterOutOut = curveInterOut as ICurve;

						var curveInterOut0 = (curveInter as Entity).Clone() as Entity;
						var vTemp0 = (v2.Clone() as Vector3D );
						vTemp0.Length = sectionSize;
						curveInterOut0.Translate( vTemp0 );
						var curveInterOutOut0 = curveInterOut0 as ICurve;

						// Rigth point
						var resultP10 = (curveInterOut as Entity).Clone() as Entity;
						vTemp = (v2.Clone() as Vector3D );
						vTemp.Length = 0.2;
						resultP10.Translate( vTemp );

						curveUp = curveInterOutOut;

						curveDown = curveInterOutOut0;
						curveDownOUT = resultP10 as ICurve;
					}
				}
				else
				if( typename == "Arc" )
				{
					var arc = curveInter0 as Arc;
					var arcAxisZ = arc.Plane.AxisZ;
					Vector3D planeAxisZ;
					if( plane1 != null )
						planeAxisZ = (plane1.AxisZ.Clone() as Vector3D );
					else
						planeAxisZ = (plane2.AxisZ.Clone() as Vector3D );

					// Offset the curve
					curveInter = ( curveInter0 as Entity ).Clone() as ICurve;

					// The upper curve is offset within the arc's own plane. The lower curve is the
					// arc translated along the face plane normal, and the fourth curve is the
					// upper one moved 0.2 along that same normal.
					double sectionSize = dWeldingThickness / Math.Cos( Math.PI / 4.0 );
					curveUp = curveInter.Offset( sectionSize, arcAxisZ, UserMode._dTolerance, true ).FirstOrDefault();

					// Down curve
					var curveDownOUT0 = (curveInter as Entity).Clone() as Entity;
					var vTemp0 = (planeAxisZ.Clone() as Vector3D );
					vTemp0.Length = sectionSize;
					curveDownOUT0.Translate( vTemp0 );
					curveDown = curveDownOUT0 as ICurve;

					var curveDownIN0 = (curveUp as Entity).Clone() as Entity;
					var vTemp1 = (planeAxisZ.Clone() as Vector3D );
					vTemp1.Length = 0.2;
					curveDownIN0.Translate( vTemp1 );
					curveDownOUT = curveDownIN0 as ICurve;
				}
				else
				{
					// Curve types other than Line and Arc produce no bead.
					return null;
				}

				// The bead is the ruled solid joining two ruled surfaces: original-to-down and
				// up-to-downOUT.
				Surface s1   = Surface.Ruled( curveInter, curveDown );
				Surface s2   = Surface.Ruled( curveUp, curveDownOUT );
				try
				{
					bWelding = Brep.Ruled( s1, s2, 0.001 );
				}
				catch( EyeshotException )
				{
				}
			}

			return bWelding;
		}
	}
}
