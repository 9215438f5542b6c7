/*
 * Builds the in-memory view of product templates and their profiles. ProductTemplateEntry holds
 * one template's id, designation and type together with a list of ProductProfileEntry items. An
 * entry is built from database rows, by copying another entry, or from a single model and type
 * string. CanBeUnfolded decides from the template id and the unfold settings whether the
 * template's parts can be unfolded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnfoldSettings;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;

using CAMData.Data;

namespace DraleRix
{
	public class ProductTemplateEntry
	{
		public List<ProductProfileEntry> ProductProfileEntries
		{
			get
			{
				return _lProductProfileEntries;
			}
			set
			{
				_lProductProfileEntries = value;
			}
		}

		public int IdProductTemplate
		{
			get
			{
				return _iIdProductTemplate;
			}
			set
			{
				_iIdProductTemplate = value;
			}
		}

		public string Designation
		{
			get
			{
				return _sDesignation;
			}
			set
			{
				_sDesignation = value;
			}
		}

		public int PT_Type
		{
			get
			{
				return _iPT_Type;
			}
			set
			{
				_iPT_Type = value;
			}
		}

		/// <summary>
		/// Ids start at -1 to mark an entry not tied to a database row; the profile list stays null
		/// here.
		/// </summary>
		public ProductTemplateEntry()
		{
			_iIdProductTemplate = -1;
			_sDesignation = null;
			_iPT_Type = -1;
		}

		/// <summary>
		/// Copies the profile entries one by one, so changes to the copy's list or its entries do
		/// not reach the source; a source with a null list yields an empty one.
		/// </summary>
		public ProductTemplateEntry(ProductTemplateEntry pte)
		{
			_iIdProductTemplate = pte._iIdProductTemplate;
			_sDesignation = pte._sDesignation;
			_iPT_Type = pte._iPT_Type;

			_lProductProfileEntries = new List<ProductProfileEntry>();
			if (pte._lProductProfileEntries != null)
			{
				foreach (ProductProfileEntry ppe in pte._lProductProfileEntries)
				{
					_lProductProfileEntries.Add(new ProductProfileEntry(ppe));
				}
			}
		}

		public ProductTemplateEntry(String sModel, String sType)
		{
			_iIdProductTemplate = -1;
			_sDesignation = sModel;
			_iPT_Type = -1;

			_lProductProfileEntries = new List<ProductProfileEntry>();
			_lProductProfileEntries.Add(new ProductProfileEntry(sType));

		}

		/// <summary>
		/// With a null pt every field keeps its default, so the id is 0 rather than -1, and a null
		/// lpf leaves the profile list null. PT_TYPE must be non-null for the int cast.
		/// </summary>
		public ProductTemplateEntry(TProductTemplate pt, List<TProductProfile> lpf)
		{
			if (pt != null)
			{
				_iIdProductTemplate = pt.IDPRODUCT_TEMPLATE;
				_sDesignation = pt.PT_DESIGNATION;
				_iPT_Type = (int)pt.PT_TYPE;
				if (lpf != null)
				{
					_lProductProfileEntries = new List<ProductProfileEntry>();
					foreach (TProductProfile prodprof in lpf)
					{
						// Only profiles whose template id equals this template's are kept; a null
						// id never matches.
						if (prodprof.IDPRODUCT_TEMPLATE == _iIdProductTemplate && prodprof.IDPRODUCT_TEMPLATE != null)
						{
							_lProductProfileEntries.Add(new ProductProfileEntry(prodprof));
						}
					}
					if (_lProductProfileEntries.Count > 0)
					{
						// Digit runs are padded to 50 characters before comparing, so the order is
						// numeric: "100x50x3" sorts after "40x20x2", where plain text order would
						// put it first. Every kept profile needs a non-null Type for the Regex
						// call.
						_lProductProfileEntries = _lProductProfileEntries.OrderBy(
							x => Regex.Replace(x.Type, "\\d+", m => m.Value.PadLeft(50, '0'))).ToList();
					}
				}
			}
		}

		/// <summary>
		/// Only template id 1 can be unfolded; under the three listed LufMode values it also needs
		/// UseQuotationExportSheetMetalProduct to be set.
		/// </summary>
		public bool CanBeUnfolded()
		{
			if (SettingsManager._eLufMode == LufMode.PrimaryAssembly || SettingsManager._eLufMode == LufMode.KeepPartsTogether 
				||  SettingsManager._eLufMode == LufMode.KeepOutlinePartsFlattened)
			{
				return IdProductTemplate == 1 && SettingsManager.UseQuotationExportSheetMetalProduct;
			}
			return IdProductTemplate == 1;
		}

		int _iIdProductTemplate;
		string _sDesignation;
		int _iPT_Type;
		List<ProductProfileEntry> _lProductProfileEntries;
	}

	public class ProductProfileEntry
	{
		public int IdMaterial
		{
			get
			{
				return _iIdMaterial;
			}
			set
			{
				_iIdMaterial = value;
			}
		}

		public int IdProductProfile
		{
			get
			{
				return _iIdProductProfile;
			}
			set
			{
				_iIdProductProfile = value;
			}
		}

		public int IdProductTemplate
		{
			get
			{
				return _iIdProductTemplate;
			}
			set
			{
				_iIdProductTemplate = value;
			}
		}

		public string Type
		{
			get
			{
				return _sType;
			}
			set
			{
				_sType = value;
			}
		}

		public ProductProfileEntry()
		{
			_iIdMaterial = -1;
			_iIdProductProfile = -1;
			_iIdProductTemplate = -1;
			_sType = null;
		}

		public ProductProfileEntry(String sType)
		{
			_iIdMaterial = -1;
			_iIdProductProfile = -1;
			_iIdProductTemplate = -1;
			_sType = sType;
		}

		public ProductProfileEntry(ProductProfileEntry ppe)
		{
			_iIdMaterial = ppe._iIdMaterial;
			_iIdProductProfile = ppe._iIdProductProfile;
			_iIdProductTemplate = ppe._iIdProductTemplate;
			_sType = ppe._sType;
		}

		/// <summary>
		/// IDMATERIAL and IDPRODUCT_TEMPLATE must be non-null for the int casts; a null pt leaves
		/// all ids at 0 and Type null.
		/// </summary>
		public ProductProfileEntry(TProductProfile pt)
		{
			if (pt != null)
			{
				_iIdMaterial = (int)pt.IDMATERIAL;
				_iIdProductProfile = pt.IDPRODUCT_PROFILE;
				_iIdProductTemplate = (int)pt.IDPRODUCT_TEMPLATE;
				_sType = pt.PP_TYPE;
			}
		}

		int _iIdMaterial;
		int _iIdProductProfile;
		int _iIdProductTemplate;
		string _sType;
	}
}
