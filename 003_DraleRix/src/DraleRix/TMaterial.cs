/*
 * Copies a CAMData material's identifier, type, density and scrap price and date into this
 * project's own material type.
 */
using System;

using UnfoldSettings;
using System.Data.Common;
using System.Data.OleDb;

using CAMData.Data;

namespace DraleRix
{
	public class TMaterial
	{
		public virtual int IDMATERIAL { get; set; }
		public virtual String TYPE { get; set; }
		public virtual double? DENSITY { get; set; }
		public virtual double? SCRAPPRICE { get; set; }
		public virtual DateTime? SCRAPDATE { get; set; }

		/// <summary>
		/// A null argument leaves IDMATERIAL at 0 and every other property null.
		/// </summary>
		public TMaterial(CAMData.Data.TMaterial mat)
		{
			if (mat != null)
			{
				IDMATERIAL = mat.IDMATERIAL;
				TYPE = mat.TYPE;
				DENSITY = mat.DENSITY;
				SCRAPPRICE = mat.SCRAPPRICE;
				SCRAPDATE = mat.SCRAPDATE;
			}
		}
	}
}
