using System;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Geometry;
using UnfoldSettings;
using IxreZa;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using Vector2D = devDept.Geometry.Vector2D;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using Entities = devDept.Eyeshot.Entities;
using Utility = devDept.Geometry.Utility;
using System.Windows.Forms;
//----------------------------------------------------------------------
using DraleRix;


namespace UnfoldFileFormat
{
	/// <summary>
	/// Class IAData
	/// </summary>
	public class IAData
	{
		/// <summary>	
		/// Name of the sheetmetal part
		/// </summary>
		public string _sName;
		/// <summary>	
		/// Composition of the part
		/// </summary>
		public List<Entity> _lEntities;
		/// <summary>	
		/// Model detected
		/// </summary>
		public string _sModelDetected;
		/// <summary>	
		/// Type detected
		/// </summary>
		public string _sTypeDetected;
        /// <summary>	
        /// matrice de transformation
        /// </summary>
        public Transformation _transformation;

        /// <summary>	
        /// Constructeur
        /// </summary>
        /// <param name="lEntities">composition du bloc à enregistrer</param>
        /// <param name="sBlockName">nom du bloc</param>
		public IAData(List<Entity> lEntities, string sBlockName, bool bUseGenericSurfaces = true, Transformation transformation = null)
		{
			// A null entity list leaves every field null, including the detected model, so the
			// part is not exported by the extractor.
			if (lEntities != null)
			{
				this._sName = sBlockName;
				this._lEntities = new List<Entity>();
                this._transformation = transformation;

				foreach (var e in lEntities)
				{
					if(e != null)
					{
						// Null entities are dropped; entities whose runtime type is exactly
						// "Surface" are kept only when generic surfaces are allowed.
						if (e.GetType().Name != "Surface" || (bUseGenericSurfaces && e.GetType().Name == "Surface"))
							this._lEntities.Add(e);
					}
				}

				// Model and type are derived from the block name alone, not from the geometry.
				PartDetectionUtilities.DetectModelType(sBlockName,out this._sModelDetected, out this._sTypeDetected);
			}
		}
	}
}
