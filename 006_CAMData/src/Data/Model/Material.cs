/*
 * Wraps three database records (material, material type and thickness) in one object and exposes
 * their keys, codes and nominal thickness as read-only values. Each derived getter returns a
 * sentinel when its record is null: -1 for an ID, -1.0 for the thickness, or "UNDEFINED" for a
 * code. Callers can therefore read an unset Material without checking for null first.
 */
namespace CAMData.Data.Model
{
	//Materiau
	public class Material
	{
		//------------------Attributs
		private TMaterial _Material;
		private TMaterialType _MaterialType;
		private TThickness _Thickness;

		//------------------Propriétés

		public TMaterial DBMaterial
		{
			get { return _Material; }
			set { _Material = value; }
		}

		public TMaterialType DBMaterialType
		{
			get { return _MaterialType; }
			set { _MaterialType = value; }
		}

		public TThickness DBThickness
		{
			get { return _Thickness; }
			set { _Thickness = value; }
		}

		/// <summary>
		/// -1 means no material record is set. IDMaterialType and IDThickness use the same
		/// sentinel.
		/// </summary>
		public int IDMaterial
		{
			get
			{
				if (_Material != null)
					return _Material.IDMATERIAL;
				else
					return -1;
			}
		}

		public string MaterialCode
		{
			get
			{
				if (_Material != null)
					return _Material.Code;
				else
					return "UNDEFINED";
			}
		}

		public int IDMaterialType
		{
			get
			{
				if (_MaterialType != null)
					return _MaterialType.IDMATERIALTYPE;
				else
					return -1;
			}
		}

		public string MaterialType
		{
			get
			{
				if (_MaterialType != null)
					return _MaterialType.CODE;
				else
					return "UNDEFINED";
			}
		}

		public int IDThickness
		{
			get
			{
				if (_Thickness != null)
					return _Thickness.IDTHICKNESS;
				else
					return -1;
			}
		}

		// Epaisseur nominale pour les matériaux
		public double Thickness
		{
			get
			{
				// THICKNESS is read through .Value, so a thickness record that is present must
				// hold a value. -1.0 is returned only when there is no record at all.
				if (_Thickness != null)
					return _Thickness.THICKNESS.Value;
				else
					return -1.0;
			}
		}

		//------------------Constructeur
		public Material()
		{
		}

		/// <summary>
		/// Stores the three records as given. Any of them may be null, and the matching getters
		/// then report their sentinels.
		/// </summary>
		public Material(TMaterial Material, TMaterialType MaterialType, TThickness Thickness)
		{
			_Material = Material;
			_MaterialType = MaterialType;
			_Thickness = Thickness;
		}
	}
}
