/*
 * Holds a part's contours, texts and comments, and derives from the contours the typed views,
 * regions and measurements used downstream. The contour list changes only through Add, AddRange,
 * Remove and RemoveAt. Each of these calls ResetDynamicProperties, so every lazily built list,
 * region and measurement is rebuilt on its next read. The typed views filter the contour list on
 * first read and keep the result. Regen regenerates each contour, its forced lead-in and lead-out,
 * its fragments and the two regions, then ComputeFields fills in the areas, centre of gravity,
 * bounding box and optimized rectangle. After that, Regen does nothing until a change or the force
 * flag resets it.
 */
using CAMData.CAMGeometry;
using CAMData.Geometry.Tools;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;

namespace CAMData.Data.Model
{
	//Définition des contours constituants la pièce au niveau des contours internes/externes
	[ProtoContract]
	public class PartGeometry
	{
		/// <summary>
		/// The ProtoMember numbers identify fields in the serialized data, so they must stay stable
		/// when members are added or reordered.
		/// </summary>
		[ProtoMember(1)]
		public List<NCMultilineText> AlphaNumMulti { get; set; } = new List<NCMultilineText>();
		[ProtoMember(2)]
		public List<NCText> AlphaNumSimple { get; set; } = new List<NCText>();
		/// <summary>
		/// AsReference lets the same NCContour instance appear in both this list and
		/// OrderedContours and be restored as a single shared object.
		/// </summary>
		[ProtoMember(3, AsReference = true)]
		private List<NCContour> allContours = new List<NCContour>();

		/// <summary>
		/// Always returns true. It returns a bool so that it matches Remove.
		/// </summary>
		public bool Add(NCContour contour)
		{
			allContours.Add(contour);
			ResetDynamicProperties();
			return true;
		}
		public bool AddRange(IEnumerable<NCContour> contours)
		{
			allContours.AddRange(contours);
			ResetDynamicProperties();
			return true;
		}
		/// <summary>
		/// Caches are cleared only when something was actually removed. If the contour is absent,
		/// the method returns false and the cached values stay valid.
		/// </summary>
		public bool Remove(NCContour contour)
		{
			bool b = allContours.Remove(contour);
			if (b == true)
				ResetDynamicProperties();
			return b;
		}
		/// <summary>
		/// An index outside the list throws from List.RemoveAt before any cache is cleared.
		/// </summary>
		public bool RemoveAt(int index)
		{
			allContours.RemoveAt(index);
			ResetDynamicProperties();
			return true;
		}
		/// <summary>
		/// Clears every cached view, region and measurement, and clears RegenDone, so that the next
		/// Regen recomputes everything. Surface and HoleSurface go back to their -1.0 "not
		/// computed" value. The caches follow only list changes made through this class, not
		/// in-place edits to a contour's Type or IsCutted.
		/// </summary>
		private void ResetDynamicProperties()
		{
			this._External = null;
			this._InternalContours = null;
			this._Evt600 = null;
			this._Evt610 = null;
			this._FlyCut = null;
			this._CommonCut = null;
			this._ContoursNU = null;
			this._HoleCut = null;
			this._Marking = null;
			this._OpenClosed = null;
			this._OpenOpen = null;
			this._Protection = null;
			this._Milling = null;
			this._Bending = null;
			this._Welding = null;
			this._Bevel = null;
			this._Preselection6 = null;
			this._Preselection7 = null;
			this._Preselection11 = null;
			this._Preselection12 = null;
			this._PartSurface = null;
			this._PartHole = null;
			this.RegenDone = false;
			Surface = -1.0;
			HoleSurface = -1.0;
			BoxMin = null;
			BoxMax = null;
			BoxSize = null;
			CG = null;
			OptimizedRectangle = null;
			OptimizedRectangleAngle = 0;
		}

		//------------------Propriiétés
		public IReadOnlyList<NCContour> Contours { get { return this.allContours; } }
		/// <summary>
		/// This list is set from outside and is not touched by ResetDynamicProperties, so adding or
		/// removing contours does not update it.
		/// </summary>
		[ProtoMember(4, AsReference = true)]
		public List<NCContour> OrderedContours { get; set; }
		[ProtoMember(5)]
		public byte Quality { get; set; }
		/// <summary>
		/// Stays at -1.0 until ComputeFields runs through Regen.
		/// </summary>
		public double Surface { get; private set; } = -1.0;
		public double HoleSurface { get; private set; } = -1.0;

		public Point3D BoxMin { get; private set; } = null;
		public Point3D BoxMax { get; private set; } = null;
		public Size3D BoxSize { get; private set; } = null;
		public Point3D CG { get; private set; } = null;

		public double OptimizedRectangleAngle { get; private set; } = 0;
		public Size2D OptimizedRectangle { get; private set; } = null;

		private NCContour _External = null;
		public NCContour External
		{
			// The first contour typed External, or null if the part has none.
			get { if (_External == null) { _External = Contours.Where(x => x.Type == ContourType.External).FirstOrDefault(); } return _External; }
		}


		private IReadOnlyList<NCContour> _InternalContours;
		public IReadOnlyList<NCContour> InternalContours
		{
			// Like most typed views, this one keeps only contours whose IsCutted is true. Uncut
			// contours are collected in ContoursNU.
			get { if (_InternalContours == null) { _InternalContours = Contours.Where(x => x.Type == ContourType.Internal && x.IsCutted).ToList(); } return _InternalContours; }
		}

		// Coupe d'arrêt de perçage
		private IReadOnlyList<NCContour> _Evt600 = null;
		public IReadOnlyList<NCContour> Evt600
		{
			get { if (_Evt600 == null) { _Evt600 = Contours.Where(x => x.Type == ContourType.Evt600 && x.IsCutted).ToList(); } return _Evt600; }
		}

		// Coupe de perçage
		private IReadOnlyList<NCContour> _Evt610 = null;
		public IReadOnlyList<NCContour> Evt610
		{
			get { if (_Evt610 == null) { _Evt610 = Contours.Where(x => x.Type == ContourType.Evt610 && x.IsCutted).ToList(); } return _Evt610; }

		}

		//Trous provoqués par le Nstep/Roller présent dans les scraps
		private IReadOnlyList<NCContour> _HoleCut;
		public IReadOnlyList<NCContour> HoleCut
		{
			get { if (_HoleCut == null) { _HoleCut = Contours.Where(x => x.Type == ContourType.HoleCut && x.IsCutted).ToList(); } return _HoleCut; }

		}

		private IReadOnlyList<NCContour> _OpenClosed;
		public IReadOnlyList<NCContour> OpenClosed
		{
			get { if (_OpenClosed == null) { _OpenClosed = Contours.Where(x => x.Type == ContourType.OpenClosed && x.IsCutted).ToList(); } return _OpenClosed; }

		}

		private IReadOnlyList<NCContour> _OpenOpen;
		public IReadOnlyList<NCContour> OpenOpen
		{
			get { if (_OpenOpen == null) { _OpenOpen = Contours.Where(x => x.Type == ContourType.OpenOpen && x.IsCutted).ToList(); } return _OpenOpen; }

		}

		private IReadOnlyList<NCContour> _Marking;
		public IReadOnlyList<NCContour> Marking
		{
			get { if (_Marking == null) { _Marking = Contours.Where(x => x.Type == ContourType.Marking && x.IsCutted).ToList(); } return _Marking; }

		}

		private IReadOnlyList<NCContour> _CommonCut;
		public IReadOnlyList<NCContour> CommonCut
		{
			get { if (_CommonCut == null) { _CommonCut = Contours.Where(x => x.Type == ContourType.CommonCut && x.IsCutted).ToList(); } return _CommonCut; }

		}

		// Contours de flycut, pour la surface
		private IReadOnlyList<NCContour> _FlyCut;
		public IReadOnlyList<NCContour> FlyCut
		{
			get { if (_FlyCut == null) { _FlyCut = Contours.Where(x => x.Type == ContourType.FlyCut && x.IsCutted).ToList(); } return _FlyCut; }

		}

		private IReadOnlyList<NCContour> _ContoursNU;
		public IReadOnlyList<NCContour> ContoursNU
		{
			// Gathers every uncut contour whatever its type, so a contour can appear both here and
			// in Protection.
			get { if (_ContoursNU == null) { _ContoursNU = Contours.Where(x => !x.IsCutted).ToList(); } return _ContoursNU; }

		}

		private IReadOnlyList<NCContour> _Protection;
		public IReadOnlyList<NCContour> Protection
		{
			// Unlike the other typed views, this one does not filter on IsCutted.
			get { if (_Protection == null) { _Protection = Contours.Where(x => x.Type == ContourType.Protection).ToList(); } return _Protection; }

		}

		// Contours d'usinage
		private IReadOnlyList<NCContour> _Milling;
		public IReadOnlyList<NCContour> Milling
		{
			get { if (_Milling == null) { _Milling = Contours.Where(x => x.Type == ContourType.Milling && x.IsCutted).ToList(); } return _Milling; }

		}

		private IReadOnlyList<NCContour> _Bending;
		public IReadOnlyList<NCContour> Bending
		{
			get { if (_Bending == null) { _Bending = Contours.Where(x => x.Type == ContourType.Bending && x.IsCutted).ToList(); } return _Bending; }

		}

		private IReadOnlyList<NCContour> _Welding;
		public IReadOnlyList<NCContour> Welding
		{
			get { if (_Welding == null) { _Welding = Contours.Where(x => x.Type == ContourType.Welding && x.IsCutted).ToList(); } return _Welding; }

		}

		private IReadOnlyList<NCContour> _Bevel;
		public IReadOnlyList<NCContour> Bevel
		{
			get { if (_Bevel == null) { _Bevel = Contours.Where(x => x.Type == ContourType.Bevel && x.IsCutted).ToList(); } return _Bevel; }

		}

		private IReadOnlyList<NCContour> _Preselection6;
		public IReadOnlyList<NCContour> Preselection6
		{
			get { if (_Preselection6 == null) { _Preselection6 = Contours.Where(x => x.Type == ContourType.Preselection6 && x.IsCutted).ToList(); } return _Preselection6; }

		}

		private IReadOnlyList<NCContour> _Preselection7;
		public IReadOnlyList<NCContour> Preselection7
		{
			get { if (_Preselection7 == null) { _Preselection7 = Contours.Where(x => x.Type == ContourType.Preselection7 && x.IsCutted).ToList(); } return _Preselection7; }

		}

		private IReadOnlyList<NCContour> _Preselection11;
		public IReadOnlyList<NCContour> Preselection11
		{
			get { if (_Preselection11 == null) { _Preselection11 = Contours.Where(x => x.Type == ContourType.Preselection11 && x.IsCutted).ToList(); } return _Preselection11; }

		}

		private IReadOnlyList<NCContour> _Preselection12;
		public IReadOnlyList<NCContour> Preselection12
		{
			get { if (_Preselection12 == null) { _Preselection12 = Contours.Where(x => x.Type == ContourType.PReselection12 && x.IsCutted).ToList(); } return _Preselection12; }

		}


		[ProtoMember(6)]
		public List<Text> Comments { get; set; } = new List<Text>();

		/// <summary>
		/// The part's material area: the external outline with the cut internal contours and
		/// fly-cut contours as the other boundaries of the Region.
		/// </summary>
		private Region _PartSurface;
		public Region PartSurface
		{
			get
			{
				if (_PartSurface == null)
				{
					List<ICurve> l = new List<ICurve>();

					l.Add(this.External);
					l.AddRange(this.InternalContours);
					l.AddRange(this.FlyCut);
					_PartSurface = new Region(l);
				}
				return _PartSurface;
			}
		}


		private Region _PartHole;
		public Region PartHole
		{
			get
			{
				if (_PartHole == null)
				{
					List<ICurve> l = new List<ICurve>();

					// Built from the external outline alone, so its area is that of the outline
					// with no holes taken away.
					l.Add(this.External);

					_PartHole = new Region(l);
				}
				return _PartHole;
			}
		}

		/// <summary>
		/// Set at the end of Regen and cleared by ResetDynamicProperties. Regen skips all its work
		/// while this is set, unless force is passed.
		/// </summary>
		private bool RegenDone = false;

		public void Regen(devDept.Eyeshot.RegenParams rgp, bool force = false)
		{
			if (RegenDone && !force) return;

			// Contours are regenerated first, so that the regions and ComputeFields work on
			// up-to-date geometry.
			foreach (NCContour contour in Contours)
			{
				contour.Regen(rgp);
				if (contour.ForcedLeadIn != null)
					contour.ForcedLeadIn.Regen(rgp);
				if (contour.ForcedLeadOut != null)
					contour.ForcedLeadOut.Regen(rgp);
				if (contour.Fragments != null)
					foreach (NCContour fragment in contour.Fragments)
						fragment.Regen(rgp);
			}

			// Reading PartSurface and PartHole builds them on first use if they are not already
			// cached.
			PartSurface.Regen(rgp);
			PartHole.Regen(rgp);

			ComputeFields();

			RegenDone = true;
		}

		/// <summary>
		/// Same sequence as the overload above, but it regenerates with a plain chord deviation
		/// (default 0.001) instead of Eyeshot RegenParams.
		/// </summary>
		public void Regen(double deviation = 0.001, bool force = false)
		{
			if (RegenDone && !force) return;

			foreach (NCContour contour in Contours)
			{
				contour.Regen(deviation);
				if (contour.ForcedLeadIn != null)
					contour.ForcedLeadIn.Regen(deviation);
				if (contour.ForcedLeadOut != null)
					contour.ForcedLeadOut.Regen(deviation);
				if (contour.Fragments != null)
					foreach (NCContour fragment in contour.Fragments)
						fragment.Regen(deviation);
			}

			PartSurface.Regen(deviation);
			PartHole.Regen(deviation);

			ComputeFields();

			RegenDone = true;
		}

		/// <summary>
		/// Assumes the part has an external contour, because the bounding box and optimized
		/// rectangle are all read from External.
		/// </summary>
		void ComputeFields()
		{
			// GetArea returns the region's area and also outputs its centroid, which becomes the
			// part's CG.
			Surface = PartSurface.GetArea(out Point3D cg);
			CG = cg;

			// Only the area is kept here. The centroid of the outline region is discarded.
			HoleSurface = PartHole.GetArea(out Point3D cg3);

			// The corners are cloned so that BoxMin and BoxMax do not share point objects with the
			// External contour.
			BoxMin = External.BoxMin.Clone() as Point3D;
			BoxMax = External.BoxMax.Clone() as Point3D;
			BoxSize = new Size3D(BoxMin, BoxMax);

			// The step argument is 5 degrees expressed in radians: 5 × π / 180 ≈ 0.0873.
			External.UpdateOptimizedBounding(5.0 * System.Math.PI / 180);
			OptimizedRectangle = new Size2D(External.OptimizedBounding.Size.X, External.OptimizedBounding.Size.Y);
			NTransformationUtility.TransformationToPosition(External.OptimizedBounding.Transformation, out NCPosition p);
			// The position angle is in degrees and is stored in radians. For example, 90 becomes
			// 90 × π / 180 ≈ 1.5708.
			OptimizedRectangleAngle = p.Angle * System.Math.PI / 180;
		}
	}
}
