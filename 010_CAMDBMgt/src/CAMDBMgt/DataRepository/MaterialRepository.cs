/*
 * Reads and writes materials, material types, thicknesses and prices with Dapper. Every method
 * opens its own DBContext and disposes it before returning. The first group of lookups joins
 * MATERIAL to MATERIAL_LOCAL_CODES and merges the joined rows into one TMaterial per id, each
 * carrying a LocalCodes list. The later group serves selection lists: it returns every matching
 * row and sets a ref argument to the requested item, or to the first row when that item is absent.
 * Single-row lookups return null on no match, except for the Exist overloads, which may return a
 * fallback row while leaving Exist false. Insert methods store the key returned by Dapper.Contrib
 * Insert on the object they return, and only the methods with a Transaction parameter can run
 * inside a caller's transaction.
 */
using CAMData.Data;
using CAMData.Data.DBManagement;
using CAMData.General;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CAMDBMgt.DataRepository
{
    /// <summary>
    /// Repository to query MATERIAL, MATERIAL_TYPE, THICKNESS and Price
    /// parameters which are associated to Efficiency Time icon in LayoutWSN.
    /// </summary>
    public class MaterialRepository
    {
        /// <summary>
        /// Returns one TMaterial per material id, each with a LocalCodes list. For example,
        /// material 5 with two translation rows yields one material with two codes, and material 7
        /// with no translation row yields one code whose CODE is its TYPE and whose LANGUAGECODE is
        /// GlobalContext.LanguageCode.
        /// </summary>
        public List<TMaterial> GetAllMaterials(System.Data.Common.DbTransaction? Transaction = null)
        {
            List<TMaterial> materials;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                // we need to use a dictionary to keep only one instance of the material
                Dictionary<Int32, TMaterial> lookup = new Dictionary<Int32, TMaterial>();
                // The sequence Query returns is discarded, because the result is built in lookup
                // by the map lambda. splitOn "lcID" makes the columns from the lcID alias onward
                // map to TMaterialLocalCode, so that alias and the column order must stay as they
                // are for the split to work.
                dbContext.CNX.Query<TMaterial, TMaterialLocalCode, TMaterial>(
                    @"select m.IDMaterial as IDMaterial, m.Density, m.ScrapDate, m.ScrapPrice, m.Type, lc.IDMaterial as lcID, lc.Code, 
                    lc.LanguageCode from MATERIAL m LEFT OUTER JOIN MATERIAL_LOCAL_CODES lc ON lc.IDMaterial = m.IDMaterial",
                    (m, lc) =>
                    {
                        // if working without linked data, lc is null
                        lc = lc ?? new TMaterialLocalCode();
                        if (lc.IDMATERIAL == null)
                        {
                            // Sets the code's owning material id from the material whenever the
                            // joined row did not supply it.
                            lc.IDMATERIAL = m.IDMATERIAL;
                        }
                        // if there's several lines for a material (i.e. translations)
                        if (!lookup.TryGetValue(m.IDMATERIAL, out TMaterial currentMaterial))
                        {
                            // The first row seen for an id stores that row's material object. On
                            // later rows the fresh m is dropped, so the scalar fields always come
                            // from the first row of each material.
                            lookup.Add(m.IDMATERIAL, currentMaterial = m);
                        }
                        // we create an empty list of translations
                        if (currentMaterial.LocalCodes == null)
                        {
                            // Creates the list once per material. Later rows for the same id reuse
                            // it, which is how the translations accumulate.
                            currentMaterial.LocalCodes = new List<TMaterialLocalCode>();
                        }
                        // if there's no code, we use Type
                        if (lc.CODE == null)
                        {
                            // A material with no translation row gets a single code built from
                            // TYPE and the current language. This keeps LocalCodes from ever being
                            // empty for a returned material.
                            lc.CODE = m.TYPE;
                            lc.LANGUAGECODE = GlobalContext.LanguageCode;
                        }
                        // we add the translation to previously created list
                        currentMaterial.LocalCodes.Add(lc);
                        // What the lambda returns only goes into the discarded sequence. Returning
                        // the shared instance keeps it consistent with lookup.
                        return currentMaterial;
                    }, transaction: Transaction,
                    splitOn: "lcID" // we get one item per materialTranslation row
                    );
                // The list is built inside the using block, before the context is disposed.
                materials = lookup.Values.ToList();
            }
            return materials;
        }

        /// <summary>
        /// Get Material Types for a specific material or all
        /// </summary>
        /// <param name="Material">if null, get all Material types</param>
        /// <returns></returns>
        public List<TMaterialType> GetMaterialTypes(TMaterial? Material = null, System.Data.Common.DbTransaction? Transaction = null)
        {
            // Returns MATERIAL_TYPE rows, either all of them or only those whose IDMaterial equals
            // the given material's IDMATERIAL. An empty table or no match gives an empty list.
            List<TMaterialType> types;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                string sql = "Select * from MATERIAL_TYPE";
                // The WHERE clause is appended only when a material is given, so with null the
                // query returns every type of every material.
                if (Material != null)
                {
                    sql += " Where IDMaterial = @IDMaterial";
                }
                // The unfiltered query is sent with no parameter object, since its SQL has no
                // placeholder to bind.
                if (Material == null)
                {
                    types = dbContext.CNX.Query<TMaterialType>(sql, 
                        transaction: Transaction).ToList<TMaterialType>();
                }
                else
                {
                    // The anonymous object supplies the value for the @IDMaterial placeholder from
                    // the material's IDMATERIAL property.
                    types = dbContext.CNX.Query<TMaterialType>(sql, new { Material.IDMATERIAL},
                        transaction: Transaction).ToList<TMaterialType>();
                }
            }
            return types;
        }

        /// <summary>
        /// Get Thicknesses for a specific material or all
        /// </summary>
        /// <param name="Material">if null, get all thicknesses</param>
        /// <returns></returns>
        public List<TThickness> GetThicknesses(TMaterial? Material = null,
            System.Data.Common.DbTransaction? Transaction = null)
        {
            // Same shape as GetMaterialTypes, applied to THICKNESS rows. A null material returns
            // all thicknesses, otherwise only those of that material.
            List<TThickness> thicknesses;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                string sql = "Select * from THICKNESS";
                // The filter is added only for a non-null material, and the parameter object is
                // passed only in that case as well.
                if (Material != null)
                {
                    sql += " Where IDMaterial = @IDMaterial";
                }
                if (Material == null)
                {
                    thicknesses = dbContext.CNX.Query<TThickness>(sql,
                        transaction: Transaction).ToList<TThickness>();
                }
                else
                {
                    thicknesses = dbContext.CNX.Query<TThickness>(sql, new { Material.IDMATERIAL },
                        transaction: Transaction).ToList<TThickness>();
                }
            }
            return thicknesses;
        }

        /// <summary>
        /// Get Material from type
        /// </summary>
        /// <param name="ToFind">material with the Type or the id to look for</param>
        /// <returns>material object if found, null if not found</returns>
        public TMaterial? GetMaterial(TMaterial ToFind, System.Data.Common.DbTransaction? Transaction = null)
        {
            // Uses the same join and merge as GetAllMaterials but narrows the rows first, then
            // returns one merged material or null.
            TMaterial? material = null;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                string sql = @"select m.IDMaterial as IDMaterial, m.Density, m.ScrapDate, m.ScrapPrice, m.Type, lc.IDMaterial as lcID, lc.Code, 
                                 lc.LanguageCode from MATERIAL m LEFT OUTER JOIN MATERIAL_LOCAL_CODES lc ON lc.IDMaterial = m.IDMaterial";
                object? parameters = null;
                // TYPE wins over the id. A ToFind with an empty TYPE and IDMATERIAL 12 filters on
                // id 12. With an empty TYPE and an id of 0 or less, no WHERE is added and every
                // material is read.
                if (!string.IsNullOrEmpty(ToFind.TYPE))
                {
                    sql += " Where m.Type = @TYPE";
                    parameters = new { ToFind.TYPE };
                }
                else if (ToFind.IDMATERIAL > 0)
                {
                    sql += " Where m.IDMaterial = @IDMATERIAL";
                    parameters = new { ToFind.IDMATERIAL };
                }
                // we need to use a dictionary to keep only one instance of the material
                Dictionary<Int32, TMaterial> lookup = new Dictionary<Int32, TMaterial>();
                // Parameters may be null here, which is the case when no WHERE clause was
                // appended.
                dbContext.CNX.Query<TMaterial, TMaterialLocalCode, TMaterial>(
                    sql,
                    (m, lc) =>
                    {
                        // if working without linked data, lc is null
                        lc = lc ?? new TMaterialLocalCode();
                        if (lc.IDMATERIAL == null)
                        {
                            lc.IDMATERIAL = m.IDMATERIAL;
                        }
                        // if there's several lines for a material (i.e. translations)
                        if (!lookup.TryGetValue(m.IDMATERIAL, out TMaterial? currentMaterial))
                        {
                            // As in GetAllMaterials, only the first row's material object is kept
                            // per id, and later rows only add codes.
                            lookup.Add(m.IDMATERIAL, currentMaterial = m);
                        }
                        // we create an empty list of translations
                        if (currentMaterial.LocalCodes == null)
                        {
                            currentMaterial.LocalCodes = new List<TMaterialLocalCode>();
                        }
                        // if there's no code, we use Type
                        if(lc.CODE == null)
                        {
                            lc.CODE = m.TYPE;
                            // A material without translations gets its TYPE as the code in the
                            // current GlobalContext language.
                            lc.LANGUAGECODE = GlobalContext.LanguageCode;
                        }
                        // we add the translation to previously created list
                        currentMaterial.LocalCodes.Add(lc);
                        return currentMaterial;
                    },
                    parameters,
                    splitOn: "lcID" // we get one item per materialTranslation row
                    ,transaction:Transaction
                    );
                // lookup stays empty when no row matched, so material stays null.
                if (lookup.Count > 0)
                {
                    // Takes the first value the dictionary yields. With a filter on TYPE or id
                    // this is normally the only material, and without a filter it is one material
                    // out of the whole table.
                    material = lookup.Values.First();
                }
            }
            return material;
        }

        /// <summary>
        /// Get material Type from MaterialType input instancce
        /// enough set the id or the code
        /// </summary>
        /// <param name="ToFind"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        public TMaterialType? GetMaterialType(TMaterialType ToFind, System.Data.Common.DbTransaction? Transaction = null)
        {
            // Finds one material type through one of three criteria, chosen from which ToFind
            // fields are set.
            TMaterialType? found = null;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                string sql ="Select IDMATERIAL, IDMATERIALTYPE, CODE, COMMENT from MATERIAL_TYPE";
                object? parameters = null;
                // A non-zero IDMATERIAL with a CODE matches both. An IDMATERIAL of 0 with a CODE
                // matches the code across all materials. A null CODE falls to the IDMATERIALTYPE
                // branch whatever IDMATERIAL holds. For example, IDMATERIAL 3 with CODE "A"
                // selects the type "A" of material 3.
                if (ToFind.IDMATERIAL != 0 && ToFind.CODE!=null)
                {
                    sql += " where IDMATERIAL = @IDMATERIAL and CODE = @CODE";
                    parameters = new { ToFind.IDMATERIAL , ToFind.CODE };
                }
                else if (ToFind.IDMATERIAL ==0 && ToFind.CODE!=null)
                {
                    // Without a material id, the same code under several materials can match more
                    // than one row.
                    sql += " where CODE = @CODE";
                    parameters = new { ToFind.CODE };
                }
                else
                {
                    // This branch is reached whenever CODE is null, so IDMATERIALTYPE must then be
                    // set for a match.
                    sql += " where IDMATERIALTYPE = @IDMATERIALTYPE";
                    parameters = new { ToFind.IDMATERIALTYPE };
                }
                // FirstOrDefault gives null when no row matches. With no ORDER BY, the database
                // decides which of several matches comes first.
                found = dbContext.CNX.Query<TMaterialType>(
                    sql,
                    parameters,
                    transaction: Transaction
                ).FirstOrDefault();
            }
            return found;
        }

        /// <summary>
        /// Get Thickness from Thickness input instancce
        /// enough set the id or thickness and idmaterial
        /// </summary>
        /// <param name="ToFind"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        public TThickness? GetThickness(TThickness ToFind, System.Data.Common.DbTransaction? Transaction = null)
        {
            // IDMATERIAL shd be set anyway
            TThickness found = null;
            // Finds one thickness, either by material and value or by its own id.
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                string sql = "Select IDMATERIAL, IDTHICKNESS, THICKNESS from THICKNESS";
                object? parameters = null;
                // Throws only when neither a material id nor a thickness id is given. A ToFind
                // with IDTHICKNESS 8 and no IDMATERIAL passes this check.
                if (!ToFind.IDMATERIAL.HasValue && ToFind.IDTHICKNESS == 0)
                {
                    throw new ArgumentException("IDMATERIAL missing: find thickness using IDThickness or IDMaterial ans Thickness values");
                }
                // A set THICKNESS value takes precedence, and the query then uses IDMATERIAL
                // together with THICKNESS. IDTHICKNESS is used only when THICKNESS is null.
                if (ToFind.THICKNESS != null)
                {
                    sql += " where IDMATERIAL = @IDMATERIAL AND THICKNESS = @THICKNESS";
                    parameters = new { ToFind.IDMATERIAL, ToFind.THICKNESS };
                }
                else
                {
                    sql += " where IDTHICKNESS = @IDTHICKNESS";
                    parameters = new { ToFind.IDTHICKNESS };
                }
                // Returns null when no row matches. When several match, the first row the database
                // returns is used.
                found = dbContext.CNX.Query<TThickness>(
                    sql,
                    parameters,
                    transaction: Transaction
                ).FirstOrDefault();
            }
            return found;
        }

        //
        // GetData from WSN
        //
        public IEnumerable<TMaterial>? CBInitMaterial(int? IdMaterial, ref TMaterial? MaterialString)
        {
            // Returns all materials ordered by Type and sets MaterialString to the selected one.
            // When the table is empty, MaterialString keeps whatever value the caller passed in.
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                // buffered: true loads all rows into memory, so the repeated Count, First and
                // Where calls below read the list and do not run the query again.
                IEnumerable<TMaterial> dtaTMaterial = DbCommWSN.Query<TMaterial>("Select * from Material Order by Type", buffered: true);
                if (dtaTMaterial != null && dtaTMaterial.Count() > 0)
                {
                    // A null or zero id selects the first material in Type order.
                    if (IdMaterial == null || IdMaterial == 0)
                    {
                        MaterialString = dtaTMaterial.First();
                    }
                    else
                    {
                        // An id that is not present leaves MaterialString null here, and the block
                        // below then replaces it.
                        MaterialString = dtaTMaterial.Where(x => x.IDMATERIAL == IdMaterial).FirstOrDefault();
                    }
                }
                // Fallback for an unknown id. For example, IdMaterial 99 with no such row selects
                // the first material in Type order.
                if (MaterialString == null && dtaTMaterial != null && dtaTMaterial.Count() > 0)
                {
                    MaterialString = dtaTMaterial.First();
                }
                return dtaTMaterial;
            }
        }
        /// <summary>
        /// Returns the types of one material ordered by CODE and sets the ref to the selected type.
        /// A null, zero or negative IdMaterial fails the lifted comparison, so the method returns
        /// null without querying and leaves the ref as passed.
        /// </summary>
        public IEnumerable<TMaterialType>? CBInitMaterialType(int? IdMaterial, int? IdMaterialType, ref TMaterialType? oMaterialTypeString)
        {
            if (IdMaterial > 0)
            {
                using (DBContext dbContext = DBContext.GetDBContext())
                {
                    System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                    // The material id is written into the SQL text as an integer, and the rows are
                    // buffered so they can be counted and searched in memory.
                    IEnumerable<TMaterialType> dtaTMaterial = 
						DbCommWSN.Query<TMaterialType>("Select * from Material_Type where IdMaterial = " +
                        IdMaterial.ToString() + " Order by CODE", buffered: true );
                    if (dtaTMaterial != null && dtaTMaterial.Count() > 0)
                    {
                        // A null or zero type id selects the first type in CODE order.
                        if (IdMaterialType == null || IdMaterialType == 0)
                        {
                            oMaterialTypeString = dtaTMaterial.First();
                        }
                        else
                        {
                            // Null here when the id is not among this material's types, for
                            // instance a type that belongs to another material.
                            oMaterialTypeString = dtaTMaterial.Where(x => x.IDMATERIALTYPE == IdMaterialType).FirstOrDefault();
                        }
                    }
                    // Falls back to the first type whenever no match was set and the list is not
                    // empty.
                    if (oMaterialTypeString == null && dtaTMaterial != null && dtaTMaterial.Count() > 0)
                    {
                        oMaterialTypeString = dtaTMaterial.First();
                    }
                    // The buffered rows are returned even when the sequence is empty.
                    return dtaTMaterial;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Works like CBInitMaterialType but reads the types of every material in CODE order. It
        /// therefore never returns null for a missing material id.
        /// </summary>
        public List<TMaterialType>? GetMaterialTypeALL(int? IdMaterialType, ref TMaterialType? oMaterialTypeString)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TMaterialType> dtaTMaterial =
					DbCommWSN.Query<TMaterialType>("Select * from Material_Type Order by CODE", buffered: true);
                if (dtaTMaterial != null && dtaTMaterial.Count() > 0)
                {
                    if (IdMaterialType == null || IdMaterialType == 0)
                    {
                        oMaterialTypeString = dtaTMaterial.First();
                    }
                    else
                    {
                        // Searches all types, so any type id in the table can be selected whatever
                        // its material.
                        oMaterialTypeString = dtaTMaterial.Where(x => x.IDMATERIALTYPE == IdMaterialType).FirstOrDefault();
                    }
                }
                if (oMaterialTypeString == null && dtaTMaterial != null && dtaTMaterial.Count() > 0)
                {
                    oMaterialTypeString = dtaTMaterial.First();
                }
                // Copies the buffered rows into a List, which is empty when the table is.
                return dtaTMaterial.ToList<TMaterialType>();
            }
        }
        /// <summary>
        /// Passes 0 so that only the full list matters. The selection written to the local is
        /// discarded.
        /// </summary>
        public List<TMaterialType>? GetMaterialTypeALL()
        {
            TMaterialType? oMaterialTypeString = null;
            return GetMaterialTypeALL(0, ref oMaterialTypeString);
        }
        /// <summary>
        /// Returns the thicknesses of one material in ascending order and sets the ref to the
        /// selected one. A missing or non-positive IdMaterial returns null without a query and
        /// leaves the ref untouched.
        /// </summary>
        public IEnumerable<TThickness>? CBInitThickness(int? IdMaterial, int? IdThickness, ref TThickness? oThicknessString)
        {
            if (IdMaterial > 0)
            {
                using (DBContext dbContext = DBContext.GetDBContext())
                {
                    System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                    IEnumerable<TThickness> dtaTThickness =
						DbCommWSN.Query<TThickness>("Select * from Thickness where IdMaterial = " + IdMaterial.ToString() + " Order by Thickness", buffered: true);
                    if (dtaTThickness != null && dtaTThickness.Count() > 0)
                    {
                        // A null or zero thickness id selects the smallest thickness of the
                        // material.
                        if (IdThickness == null || IdThickness == 0)
                        {
                            oThicknessString = dtaTThickness.First();
                        }
                        else
                        {
                            oThicknessString = dtaTThickness.Where(x => x.IDTHICKNESS == IdThickness).FirstOrDefault();
                        }
                    }
                    // An unknown thickness id also falls back to the smallest thickness, provided
                    // the material has any.
                    if (oThicknessString == null && dtaTThickness != null && dtaTThickness.Count() > 0)
                    {
                        oThicknessString = dtaTThickness.First();
                    }
                    return dtaTThickness;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Same selection as CBInitThickness, done over all thicknesses of all materials in
        /// ascending order.
        /// </summary>
        public List<TThickness>? GetThicknessAll(int? IdThickness, ref TThickness? oThicknessString)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
				System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TThickness> dtaTThickness =
					DbCommWSN.Query<TThickness>("Select * from Thickness Order by Thickness", buffered: true);
                if (dtaTThickness != null && dtaTThickness.Count() > 0)
                {
                    if (IdThickness == null || IdThickness == 0)
                    {
                        oThicknessString = dtaTThickness.First();
                    }
                    else
                    {
                        oThicknessString = dtaTThickness.Where(x => x.IDTHICKNESS == IdThickness).FirstOrDefault();
                    }
                }
                // When no thickness id matches, the first row, the smallest thickness in the
                // table, is selected.
                if (oThicknessString == null && dtaTThickness != null && dtaTThickness.Count() > 0)
                {
                    oThicknessString = dtaTThickness.First();
                }
                return dtaTThickness.ToList<TThickness>();
            }
        }
        /// <summary>
        /// Passes 0 so that only the ordered list of all thicknesses is used, and the selection is
        /// discarded.
        /// </summary>
        public List<TThickness>? GetThicknessAll()
        {
            TThickness? oThicknessString = null;
            return GetThicknessAll(0, ref oThicknessString);
        }

        /// <summary>
        /// Returns the thickness of the material that equals the given value, or null.
        /// </summary>
        public TThickness? GetTThickness(int? IdMaterial, double Thickness)
        {
            // The value is formatted with InvariantCulture so the SQL always gets a dot as decimal
            // separator. For example, 1.5 is written "1.5" and not "1,5", whatever the thread
            // culture is.
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TThickness> dtaTThickness =
						DbCommWSN.Query<TThickness>("Select * from Thickness Where Idmaterial = " + IdMaterial.ToString() + " And Thickness = " + Thickness.ToString(System.Globalization.CultureInfo.InvariantCulture), buffered: true);
                if ((dtaTThickness != null) && (dtaTThickness.Count() > 0))
                {
                    // When duplicate rows exist, the first one the database returns is used.
                    return dtaTThickness.First();
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="IdMaterial"></param>
        /// <param name="Thickness"></param>
        /// <param name="Exist">Warning trouble the System.Globalization.CultureInfo.InvariantCulture is SetUp per thread 20/11/07</param>
        /// <returns></returns>
        public TThickness? GetTThickness(int? IdMaterial, double Thickness, ref bool Exist)
        {
            // Exist is cleared first, so it is true only on the exact-match path. A fallback row
            // or null both leave it false.
            Exist = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TThickness> dtaTThickness =
						DbCommWSN.Query<TThickness>("Select * from Thickness Where Idmaterial = " + IdMaterial.ToString() + " And Thickness = " + Thickness.ToString(System.Globalization.CultureInfo.InvariantCulture), buffered: true);

                // The exact match uses the same invariant formatting as the overload without
                // Exist.
                if ((dtaTThickness != null) && (dtaTThickness.Count() > 0))
                {
                    Exist = true;
                    return dtaTThickness.First();
                }
                else
                {
                    // When there is no exact match, this falls back to the smallest thickness of
                    // the material and Exist stays false, as the exact thickness is not there.
                    dtaTThickness = 
						DbCommWSN.Query<TThickness>("Select Top 1 * from Thickness Where Idmaterial = " + IdMaterial.ToString() + " Order by Thickness", buffered: true);

                    if ((dtaTThickness != null) && (dtaTThickness.Count() > 0))
                    {
                        // The fallback is the smallest thickness of the same material. Callers
                        // must check Exist to tell it from an exact match.
                        return dtaTThickness.First();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Looks up a material type by material id and code, with the code passed as a Dapper
        /// parameter and the id written into the SQL text. Returns null when none matches.
        /// </summary>
        public TMaterialType? GetTMaterialType(int? IdMaterial, string Code)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TMaterialType> dtaTMaterialType = 
						DbCommWSN.Query<TMaterialType>("Select * from Material_Type Where Idmaterial = " + IdMaterial.ToString() + " And Code = @Code", new { Code }, buffered: true);
                if ((dtaTMaterialType != null) && (dtaTMaterialType.Count() > 0))
                {
                    return dtaTMaterialType.First();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Dapper.Contrib Update writes all mapped fields of the row matched by the entity's key.
        /// The result is true when a row was updated.
        /// </summary>
        public bool UpdateTMaterialType(TMaterialType MaterialTypeNewData )
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                return dbContext.CNX.Update<TMaterialType>(MaterialTypeNewData);
            }
        }
        /// <summary>
        /// IdMaterial must have a value, because casting a null int? to Int32 throws
        /// InvalidOperationException.
        /// </summary>
        public TMaterialType InsertTMaterialType(int? IdMaterial, string Code, string Comment="")
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                TMaterialType newLine = new TMaterialType();
                newLine.CODE = Code;
                newLine.IDMATERIAL=(Int32)IdMaterial;
                newLine.COMMENT = Comment;
                // Insert returns the new row's key as a long. It is narrowed to Int32 and stored
                // on the object, so the caller gets the saved row with its key set.
                newLine.IDMATERIALTYPE = (Int32)dbContext.CNX.Insert<TMaterialType>(newLine);
                return newLine;
            }
        }

        /// <summary>
        /// Same as UpdateTMaterialType for MATERIAL rows, and it returns true only when a row was
        /// updated.
        /// </summary>
        public bool UpdateTMaterial(TMaterial MaterialNewData )
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
            return dbContext.CNX.Update<TMaterial>(MaterialNewData);
        }
        }
        
        /// <summary>
        /// Inserts a MATERIAL row with the given type, density, scrap date and scrap price.
        /// </summary>
        public TMaterial InsertTMaterial(string Type, double Density, DateTime ScrapDate, double ScrapPrice = 0)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                var newLine = new TMaterial();
            newLine.TYPE = Type;
            newLine.DENSITY = Density;
            newLine.SCRAPDATE= ScrapDate;
            newLine.SCRAPPRICE = ScrapPrice;
                // The key returned by Insert is stored on the new material, so it can be used
                // right away for its types and thicknesses.
                newLine.IDMATERIAL = (Int32)dbContext.CNX.Insert<TMaterial>(newLine);
                return newLine;
        }
        }
        
        /// <summary>
        /// Inserts a thickness row for a material and returns it with its new key.
        /// </summary>
        public TThickness InsertTThickness(int idMaterial, double Thickness)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                var newLine = new TThickness();
                // The double is narrowed to float before it is stored, so the saved value is the
                // nearest single-precision number to the argument.
                newLine.THICKNESS = (float)Thickness;
                newLine.IDMATERIAL = idMaterial;
                // The inserted row's key is set on the returned object, just as in the other
                // inserts.
                newLine.IDTHICKNESS = (Int32)dbContext.CNX.Insert<TThickness>(newLine);
                return newLine;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="IdMaterial"></param>
        /// <param name="Code"></param>
        /// <param name="Exist">Warning trouble the System.Globalization.CultureInfo.InvariantCulture is SetUp per thread 20/11/07</param>
        /// <returns></returns>
        public TMaterialType? GetTMaterialType(int? IdMaterial, string Code, ref bool Exist)
        {
            // Exist becomes true only on an exact code match for the material. Otherwise it stays
            // false.
            Exist = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TMaterialType> dtaTMaterialType = 
						DbCommWSN.Query<TMaterialType>("Select * from Material_Type Where Idmaterial = " + IdMaterial.ToString() + " And Code = @Code", new { Code }, buffered: true);

                if ((dtaTMaterialType != null) && (dtaTMaterialType.Count() > 0))
                {
                    Exist = true;
                    return dtaTMaterialType.First();
                }
                else
                {
                    // The fallback is the material's first type in CODE order, and null when the
                    // material has no types at all.
                    dtaTMaterialType = 
						DbCommWSN.Query<TMaterialType>("Select Top 1 * from Material_Type Where Idmaterial = " + IdMaterial.ToString() + " Order By Code", buffered: true);
                    if ((dtaTMaterialType != null) && (dtaTMaterialType.Count() > 0))
                    {
                        return dtaTMaterialType.First();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first material whose Type equals the argument, or null.
        /// </summary>
        public TMaterial? GetTMaterial(string Type)
        {
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TMaterial> dtaTMaterialType = 
						DbCommWSN.Query<TMaterial>("Select * from Material Where Type = @Type", new { Type }, buffered: true);

                // Type is sent as a parameter. When the table holds several rows with this Type,
                // the first one the database returns is used.
                if ((dtaTMaterialType != null) && (dtaTMaterialType.Count() > 0))
                {
                    return dtaTMaterialType.First();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Exist becomes true only when a material with this Type is found.
        /// </summary>
        public TMaterial? GetTMaterial(string Type, ref bool Exist)
        {
            Exist = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                IEnumerable<TMaterial> dtaTMaterialType = 
						DbCommWSN.Query<TMaterial>("Select * from Material Where Type = @Type", new { Type }, buffered: true);

                if ((dtaTMaterialType != null) && (dtaTMaterialType.Count() > 0))
                {
                    Exist = true;
                    return dtaTMaterialType.First();
                }
                else
                {
                    // The fallback ignores Type and takes the material with the lowest IdMaterial
                    // in the whole table. It is null only when MATERIAL is empty.
                    dtaTMaterialType = 
						DbCommWSN.Query<TMaterial>("Select Top 1 * from Material Order by IdMaterial", buffered: true);
                    if ((dtaTMaterialType != null) && (dtaTMaterialType.Count() > 0))
                    {
                        return dtaTMaterialType.First();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Update the price row, or insert it when no row was updated.
        /// </summary>
        /// <param name="PriceToUpdate"></param>
        /// <returns></returns>
        public bool UpdateTPrice(TPrice PriceToUpdate, System.Data.Common.DbTransaction? Transaction = null)
        {
            // Both the Update and the Insert run on the caller's transaction when one is given, so
            // a rollback undoes either one.
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                // Update returns false when no row with the price's key exists. Only then is an
                // insert tried.
                if (!dbContext.CNX.Update<TPrice>(PriceToUpdate, transaction: Transaction))
                {
					// no row updated in table PRICE, so
					// insert a new row
                    if ((dbContext.CNX.Insert<TPrice>(PriceToUpdate, transaction: Transaction) > 0))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="TMatType"></param>
        /// <param name="TThick"></param>
        /// <param name="Exist">Warning trouble the System.Globalization.CultureInfo.InvariantCulture is SetUp per thread 20/11/07</param>
        /// <returns></returns>
        public TPrice? GetTPrice(TMaterialType TMatType, TThickness TThick, ref bool Exist, System.Data.Common.DbTransaction? Transaction = null)
        {
            // Exist is cleared first and becomes true only when a price row is found. No fallback
            // row is returned, so null and a false Exist always go together.
            Exist = false;
            using (DBContext dbContext = DBContext.GetDBContext())
            {
                System.Data.Common.DbConnection DbCommWSN = dbContext.CNX;
                // The price is keyed by the material type id and the thickness id, so both
                // arguments must be non-null. Their ids are written into the SQL text.
                IEnumerable<TPrice> dtaTMaterialPrice =
					   DbCommWSN.Query<TPrice>("Select * from Price Where IdmaterialType = " +
                                                TMatType.IDMATERIALTYPE.ToString() +
                                                " And IdThickness = " + TThick.IDTHICKNESS.ToString(), transaction: Transaction, buffered: true);

                if ((dtaTMaterialPrice != null) && (dtaTMaterialPrice.Count() > 0))
                {
                    Exist = true;
                    // When several prices share this pair, the first row the database returns is
                    // used.
                    return dtaTMaterialPrice.First();
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
