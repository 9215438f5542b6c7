/*
 * Adds a product profile row. AddProductProfile turns a dimension string such as "40x20x2" into a
 * TProductProfile and inserts it inside a transaction. For round, rectangular and square tubes,
 * mass and painting area are derived from those numbers and the material density. Template ids are
 * compared with the ids GetInfos returns for the tube product names, and any other template gets
 * zero mass and area.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using UnfoldSettings;
using Dapper;

// Dlls necessary for SQL
using CAMData.Data;
using System.Data.OleDb;

namespace DraleRix
{
	public static class SetInfos
	{
		/// <summary>
		/// Returns 0 when the row was committed and -1 when either argument is null or the insert
		/// did not take place.
		/// </summary>
		public static int AddProductProfile(String sTypeInformations, ProductTemplateEntry pte, int iBaseMaterialID)
		{
			int iRes = -1;
			if (sTypeInformations != null && pte != null)
			{
				TProductProfile tpp = new TProductProfile();
				tpp.IDMATERIAL = iBaseMaterialID;
				tpp.IDPRODUCT_TEMPLATE = pte.IdProductTemplate;
				tpp.PP_MASS = ComputeMass(iBaseMaterialID, sTypeInformations, pte.IdProductTemplate);
				tpp.PP_SURFACE = ComputePaintingArea(sTypeInformations, pte.IdProductTemplate);
				tpp.PP_TYPE = sTypeInformations;

				iRes = Insert(tpp);
			}
			return iRes;
		}

		/// <summary>
		/// Opens a connection of its own on each call. IDPRODUCT_PROFILE is not in the column list,
		/// so the stored key comes from the database. Only OleDbException is caught and turned into
		/// -1; any other exception reaches the caller.
		/// </summary>
		private static int Insert(TProductProfile tpp)
		{
			DBManager _DBm = DBManager.NewPFDBManager();
			if (_DBm != null)
			{
				DbConnection connection = _DBm.NewDbConnection();
				if (connection != null)
				{
					try
					{
						connection.Open();

						using (System.Data.IDbTransaction transaction = connection.BeginTransaction())
						{
							object o = connection.ExecuteScalar("insert into PRODUCT_PROFILE " +
								" ([IDMATERIAL], [IDPRODUCT_TEMPLATE], [PP_MASS], [PP_SURFACE], [PP_TYPE]) values " +
								" (@IDMATERIAL, @IDPRODUCT_TEMPLATE, @PP_MASS, @PP_SURFACE, @PP_TYPE)",
								new
								{
									IDMATERIAL = tpp.IDMATERIAL,
									IDPRODUCT_TEMPLATE = tpp.IDPRODUCT_TEMPLATE,
									PP_MASS = tpp.PP_MASS,
									PP_SURFACE = tpp.PP_SURFACE,
									PP_TYPE = tpp.PP_TYPE
								}, transaction);
							transaction.Commit();
						}

						connection.Close();

						return 0;
					}
					catch (OleDbException)
					{
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Splits the dimensions on 'x' and divides by 1000. A round tube "50x2" gives pi*50/1000 ≈
		/// 0.157, and a rectangular or square "40x20x2" gives 2*40/1000 + 2*20/1000 = 0.12. Round
		/// tubes need at least one value and the other tubes at least two.
		/// </summary>
		private static float ComputePaintingArea(String sTypeInformations, int IdProductTemplate)
		{
			float f = 0.0f;
			List<String> ls = StringProcess.Parse(sTypeInformations, 'x');
			if (ls != null && ls.Count > 0)
			{
				List<double> lf = new List<double>();
				foreach (String sOut in ls)
				{
					lf.Add(StringProcess.GetDouble(sOut));
				}

				if (IdProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND))
				{
					f = (float)(Math.PI * lf[0] / 1000.0);
				}
				else if (IdProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE) || IdProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE))
				{
					f = (float)(2.0 * lf[0] / 1000.0 + 2.0 * lf[1] / 1000.0);
				}
			}
			return f;
		}

		/// <summary>
		/// Mass is the cross-section area times DENSITY divided by 1000. Round "50x2" is read as
		/// diameter 50 and wall 2, so the radii are 25 and 23 and the area is pi*(625-529) ≈ 301.6.
		/// Rectangular "40x20x2" is read as width, height and wall, so the area is 40*20 - 36*16 =
		/// 224. An unknown material gives 0; a found one needs a non-null DENSITY for the cast.
		/// </summary>
		private static float ComputeMass(int iBaseMaterialID, String sTypeInformations, int IdProductTemplate)
		{
			float mass = 0.0f;
			TMaterial mat = GetInfos.GetMaterial(iBaseMaterialID);
			if (mat != null)
			{
				List<String> ls = StringProcess.Parse(sTypeInformations, 'x');
				if (ls != null && ls.Count > 0)
				{
					List<double> lf = new List<double>();
					foreach (String sOut in ls)
					{
						lf.Add(StringProcess.GetDouble(sOut));
					}

					if (IdProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND))
					{
						double dOut = lf[0] / 2.0;
						double dInRad = dOut - lf[1];
						mass = (float)((Math.PI * dOut * dOut - Math.PI * dInRad * dInRad) * mat.DENSITY / 1000.0);
					}
					else if (IdProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE) || IdProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE))
					{
						double extWidth = lf[0] - lf[2] * 2.0;
						double extLenght = lf[1] - lf[2] * 2.0;
						mass = (float)((lf[0] * lf[1] - extWidth * extLenght) * mat.DENSITY / 1000.0);
					}
				}
			}
			return mass;
		}
	}
}
