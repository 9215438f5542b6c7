/*
 * Repository for sheet stock records, built on Dapper and Dapper.Contrib over a connection
 * supplied by DBContext.GetDBContext(). Each public method opens its own context in a using block,
 * so no connection or transaction is kept between calls. Reads join SHEET with its lookup and
 * child tables. The list read then computes display sizes, prices, weight and stock value, and can
 * flag or drop sheets against a per-dimension minimum stock. Writes treat SHEET_PICTURE,
 * SHEET_FIELDS, SHEET_SPECIFIC_OFFSETS and SHEET_GEOMETRY as one-row-per-IdSheet children.
 * UpdateSheet and RemoveSheet group those child writes in a transaction, which is either the
 * caller's or one the method creates.
 */
using CAMData.Data;
using CAMData.Data.DBManagement;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Linq;
using Dapper.Contrib.Extensions;
using System.Data.OleDb;
using System.Globalization;

namespace CAMDBMgt.DataRepository
{
    /// <summary>
    /// Holds no fields, so instances keep no state and can be created freely; every method gets its
    /// own DBContext and disposes it before returning.
    /// </summary>
    public class SheetRepository
    {
        #region Select methods

        /// <summary>
        /// Convenience overload for callers that do not need the totals: the three locals only
        /// absorb the ref outputs of the full overload, and their formatted values are discarded.
        /// </summary>
        public IEnumerable<TSheet> GetSheets(DateTime? DateLimit, bool? ChkQteSupA0, bool? ChkQteSupStockMini,
                bool? ChkStockMini, bool PrixAchat)
        {
            string SurfTotal = "";
            string PoidsTotal = "";
            string StockTotal = "";

            return GetSheets(DateLimit, ChkQteSupA0, ChkQteSupStockMini, ChkStockMini, 
                PrixAchat, ref SurfTotal, ref PoidsTotal, ref StockTotal);
        }

        /// <summary>
        /// Returns the live (Ghost = 0) sheets with IDProduct_Template = 1, newest LastUseDate
        /// first, after filling display and price fields. SurfTotal, PoidsTotal and StockTotal
        /// receive the summed surface, weight and stock value as "0.00" strings in the current
        /// culture. ChkStockMini plus ChkQteSupA0 turns on the per-dimension minimum-stock check;
        /// adding ChkQteSupStockMini also removes groups that are above their limit.
        /// </summary>
        public IEnumerable<TSheet> GetSheets(DateTime? DateLimit, bool? ChkQteSupA0, bool? ChkQteSupStockMini,
                bool? ChkStockMini,bool PrixAchat, ref string SurfTotal, ref string PoidsTotal, ref string StockTotal)
        {
            List<TSheet> ListSheet = null;

            // The context is held across the whole method because the price readers and the
            // per-group stock queries in the loop below all run on the same connection.
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                //Launch query to interrogate
                string SQL = "Select S.Idsheet as IdSheet,S.IdSupplier as IdSupplier, S.CCPU as CCPU, S.Priority, S.SheetAngle, S.NSheetAngle, SPic.PICTURE as PictureBA, S.IdMaterial as IdMaterial,S.CODE" +
                    " As Code,S.IdMaterialType as IdMaterialType,S.IdThickness as IdThickness, M.TYPE as Material, MT.Code as MaterialType,T.Thickness as Thickness,S.PLength As pLength,S.pHeight As pHeight, S.Quantity As Quantity," +
                    "P_LastCalculatedWeight as P_LastCalculatedWeight, S.LastUseDate As LastUseDate, S.CutOFF As CutOFF,S.Scrap As Scrap,S.Shape As Shape,SP.PSupplier As pSupplier, S.TraceabilityCode As TraceabilityCode,S.DocumentationCode As DocumentationCode,S.Painted As Painted, S.Protected As"+
                    " Protected, S.Localization As Localization, S.SensLaminage as SensLaminage,S.PriceKg As PriceKg, S.CreationDate As CreationDate,S.LowLimit As LowLimit, (P.Price*S.P_LastCalculatedWeight*S.Quantity) as PrixStock,"+
                    "C.Customer As Customer, (S.Surface*S.Quantity) As SurfaceDisplay, S.surface as Surface, S.PurchaiseDate As PurchaiseDate,S.Grenaille As Grenaille, SF.Field1 As Field1, SF.Field2 As Field2,SF.Field3 As Field3, SF.Field4 As Field4, SF.Field5 As Field5,SF.Field6 As Field6     "
                    + "FROM ((((((( SHEET S LEFT OUTER JOIN MATERIAL M ON M.IDMaterial = S.IDMaterial) LEFT OUTER JOIN MATERIAL_TYPE MT ON MT.IDMaterialType = S.IDMaterialType) "
                    + "LEFT OUTER JOIN THICKNESS T ON T.IDThickness = S.IDThickness) LEFT OUTER JOIN SHEET_PICTURE SPic ON SPic.IDSHeet = S.IDSheet) LEFT OUTER JOIN PRICE P ON (P.IdMaterialType = S.IdMaterialType And P.IdThickness = S.IdThickness) ) LEFT OUTER JOIN SHEET_FIELDS SF ON SF.IdSheet = S.IdSHeet) "
                    + "LEFT OUTER JOIN CUSTOMERS C ON C.IdCustomer = S.IdCustomer) LEFT OUTER JOIN SUPPLIERS SP ON SP.IdSupplier = S.IdSupplier WHERE ( S.Ghost = 0 And S.IDProduct_Template = 1";

                // The WHERE clause was opened with "(" and each filter below is appended inside
                // it; the closing parenthesis is added only after the last optional filter, so new
                // filters must be inserted before that point.
                if (DateLimit != null)
                {
                    // Bound to SingleDateQueryParam.Limit in the Query call; when DateLimit is
                    // null the parameter is still sent, but no clause refers to it.
                    SQL += " And S.LastUseDate >= @Limit";
                }

                if (ChkQteSupA0 == true)
                {
                    SQL = SQL + " And S.Quantity > 0 ";
                }

                // With ChkStockMini also set, only rectangular non-cutoff sheets are kept here and
                // the quantity-versus-limit test is left to the grouped check in the loop.
                // Otherwise each sheet is compared to its own LowLimit in SQL.
                if (ChkQteSupStockMini == true)
                {
                    if (ChkStockMini == true)
                    {
                        SQL = SQL + " AND S.Shape = 1 AND S.CUTOFF = 0";
                    }
                    else
                    {
                        SQL = SQL + " AND (S.Quantity <= S.LowLimit AND S.Shape = 1 AND S.CUTOFF = 0)";
                    }
                }

                // Closes the parenthesis opened in the WHERE clause; the descending date order is
                // what callers see, since the loop below only removes entries and never reorders
                // them.
                SQL += ") Order by S.LastUseDate Desc";

                //Load info for each sheet
                ListSheet = CONTEXT.CNX.Query<TSheet>(SQL,
                    new SingleDateQueryParam
                    {                 
                        Limit = DateLimit
                    }).AsList();

                //Prix matière achat
                Dictionary<string, double> dictionaryChuteMatierePrix = new Dictionary<string, double>();

                // Opened explicitly because the two DbDataReader loops below execute commands
                // directly rather than through Dapper, which opens and closes a closed connection
                // on its own.
                CONTEXT.CNX.Open();
                // Builds a scrap price per material, keyed by the material's Type text, because
                // the scrap branch of the pricing below looks sheets up by their joined Material
                // name. Blank ScrapPrice values are skipped, so those materials price scrap at 0.
                using (DbDataReader PRReader = CONTEXT.NewDbCommand("Select ScrapPrice,Type from Material order by IdMaterial").ExecuteReader())
                {
                    while (PRReader.Read())
                    {
                        string MatScrapPrice = PRReader["ScrapPrice"].ToString();
                        if (MatScrapPrice != "")
                        {
                            // Type names are expected to be unique here, since Dictionary.Add
                            // throws on a repeated key.
                            dictionaryChuteMatierePrix.Add(PRReader["Type"].ToString(), Convert.ToDouble(MatScrapPrice));
                        }
                    }
                }

                //Prix matière vente
                Dictionary<string, double> dictionaryMatierePrix = new Dictionary<string, double>();
                // Builds the sale price per kg, keyed as "IdMaterialType-IdThickness", e.g. type 3
                // and thickness 7 give "3-7". Because rows come ordered by those two columns and
                // later duplicates are skipped, the first Price row for a pair wins.
                using (DbDataReader PRReader = CONTEXT.NewDbCommand("Select * from Price order by IdMaterialType, IdThickness").ExecuteReader())
                {
                    while (PRReader.Read())
                    {
                        string prs = PRReader["IdMaterialType"].ToString() + "-" + PRReader["IdThickness"].ToString();

                        string ps = PRReader["Price"].ToString();
                        if (ps != "" && !dictionaryMatierePrix.Keys.Contains(prs))
                        {
                            dictionaryMatierePrix.Add(prs, Convert.ToDouble(ps));
                        }
                    }
                }

                //POIDS ET SURFACE TOTAUX
                double SurfTotalV = 0.0;
                double PoidsTotalV = 0.0;
                double StockTotalV = 0.0;

                // j is declared outside the loop and stepped back by hand when the grouped stock
                // check removes the current sheet, so the element that slides into slot j is not
                // skipped.
                int j = 0;
                //Set info in each sheet object
                Dictionary<string, string> dictionaryResultSearch = new Dictionary<string, string>();

                for (j = 0; j < ListSheet.Count; j++)
                {
                    TSheet vSheet = ListSheet[j];

                    // Placeholders keep the material labels non-empty; the scrap price lookup
                    // below then searches for "[None]", which only matches a material whose Type
                    // is literally that text.
                    if (string.IsNullOrEmpty(vSheet.Material)) { vSheet.Material = "[None]"; }
                    if (string.IsNullOrEmpty(vSheet.MaterialType)) { vSheet.MaterialType = "[None]"; }

                    // Net rotation of the sheet. For example, SheetAngle 45 and NSheetAngle 45
                    // give 90, so length and height are swapped for display; 30 and -30 give 0 and
                    // nothing is swapped.
                    double total = Math.Abs((double)vSheet.SHEETANGLE.GetValueOrDefault() + (double)vSheet.NSHEETANGLE.GetValueOrDefault());
                    vSheet.pLengthDisplay = (double)vSheet.PLENGTH.GetValueOrDefault();
                    vSheet.pHeightDisplay = (double)(vSheet.PHEIGHT.GetValueOrDefault());

                    double z;

                    // Rectangular sheets swap only on an exact 90 or 270. Other shapes first bring
                    // the angle back into range, so a total of 450 becomes 90 and also swaps,
                    // whereas a rectangle at 450 keeps its stored orientation.
                    if (vSheet.SHAPE == 1)
                    {
                        vSheet.ShapeValue = "Rect.";

                        if (total == 90 || total == 270)
                        {
                            z = vSheet.pLengthDisplay;
                            vSheet.pLengthDisplay = vSheet.pHeightDisplay;
                            vSheet.pHeightDisplay = z;
                        }
                    }
                    else
                    {
                        if (vSheet.SHAPE == 2)
                        {
                            vSheet.ShapeValue = "Skel.";
                        }
                        else
                        {
                            vSheet.ShapeValue = "Free";
                        }

                        if (total < 0)
                        {
                            total = 360 + total;
                        }
                        if (total > 360)
                        {
                            total = total - 360;
                        }
                        if (total == 90 || total == 270)
                        {
                            z = vSheet.pLengthDisplay;
                            vSheet.pLengthDisplay = vSheet.pHeightDisplay;
                            vSheet.pHeightDisplay = z;
                        }
                    }


                    //Price

                    double priceKg = 0.0;

                    // Price per kg follows one rule chain. Scrap sheets take their material's
                    // scrap price. Otherwise, when PrixAchat is false and the sheet has no
                    // customer, a stored price above zero is replaced by the price-table value for
                    // its type and thickness, or by 0 when that pair has no entry. In every other
                    // case the stored PriceKg is kept, with null read as 0.
                    if (vSheet.SCRAP == true)
                    {
                        if (dictionaryChuteMatierePrix.Keys.Contains(vSheet.Material))
                        {
                            priceKg = dictionaryChuteMatierePrix[vSheet.Material];
                        }
                    }
                    else
                    {
                        if (!PrixAchat)
                        {
                            if (vSheet.Customer == null || vSheet.Customer.Trim() == "")
                            {
                                if (vSheet.PRICEKG > 0)
                                {
                                    // The key must be built exactly as when the dictionary was
                                    // filled, as "IdMaterialType-IdThickness"; an id printed
                                    // differently here would never match.
                                    if (dictionaryMatierePrix.Keys.Contains(vSheet.IDMATERIALTYPE.ToString() + "-" + vSheet.IDTHICKNESS.ToString()))
                                    {
                                        priceKg = dictionaryMatierePrix[vSheet.IDMATERIALTYPE.ToString() + "-" + vSheet.IDTHICKNESS.ToString()];
                                    }
                                }
                            }
                            else
                            {
                                priceKg = (double)vSheet.PRICEKG.GetValueOrDefault();
                            }
                        }
                        else
                        {
                            priceKg = (double)vSheet.PRICEKG.GetValueOrDefault();
                        }
                    }

                    // Writes the chosen price back into the returned sheet, so PRICEKG afterwards
                    // holds the effective price, not the stored one.
                    vSheet.PRICEKG = (float)priceKg;

                    // SurfaceDisplay comes from SQL as Surface times Quantity; zero, negative or
                    // missing values are forced to 0 and left out of the surface total.
                    if (vSheet.SurfaceDisplay > 0)
                    {
                        SurfTotalV = SurfTotalV + vSheet.SurfaceDisplay;
                    }
                    else
                    {
                        vSheet.SurfaceDisplay = 0;
                    }

                    // Weight, stock value and the weight total require both weight and quantity
                    // above zero. For example, 12.5 kg times 4 sheets gives Weight "50", and at 2
                    // per kg PrixStock is 100; otherwise all three are reset to 0.
                    if (vSheet.P_LASTCALCULATEDWEIGHT > 0 && vSheet.QUANTITY > 0)
                    {
                        vSheet.Weight = Convert.ToString(vSheet.P_LASTCALCULATEDWEIGHT * vSheet.QUANTITY);
                        vSheet.PrixStock = ((double)vSheet.P_LASTCALCULATEDWEIGHT * (double)vSheet.QUANTITY * priceKg);
                        PoidsTotalV = PoidsTotalV + ((double)vSheet.P_LASTCALCULATEDWEIGHT * (double)vSheet.QUANTITY);
                    }
                    else
                    {
                        vSheet.Weight = "0";
                        vSheet.PrixStock = 0;
                        vSheet.P_LASTCALCULATEDWEIGHT = 0;
                    }

                    // The computed PrixStock replaces the value the SQL join calculated from the
                    // Price table, so the stock total follows the price chosen above.
                    StockTotalV = StockTotalV + vSheet.PrixStock;

                    //Color code stock limit sur tole simple (by dim)
                    int PLimit = 0;
                    int qteVide = 0;
                    vSheet.ColorizeStockLimit = 0;
                    // The grouped minimum-stock check runs only for rectangular sheets, and only
                    // when both ChkStockMini and ChkQteSupA0 are set; every other sheet keeps
                    // ColorizeStockLimit at 0 and stays in the list.
                    if (ChkStockMini == true)
                    {
                        if (vSheet.SHAPE == 1)
                        {
                            if (ChkQteSupA0 == true)
                            {
                                String Paint = "0";
                                String Prot = "0";

                                // Boolean literals are written into the SQL text, so their form
                                // depends on the provider: 1/0 on a SqlConnection and true/false
                                // on any other connection type.
                                if (CONTEXT.CNX.GetType().Name == "SqlConnection")
                                {
                                    if (vSheet.PAINTED == true)
                                    {
                                        Paint = "1";
                                    }
                                    else
                                    {
                                        Paint = "0";
                                    }

                                    if (vSheet.PROTECTED == true)
                                    {
                                        Prot = "1";
                                    }
                                    else
                                    {
                                        Prot = "0";
                                    }
                                }
                                else
                                {
                                    if (vSheet.PAINTED == true)
                                    {
                                        Paint = "true";
                                    }
                                    else
                                    {
                                        Paint = "false";
                                    }

                                    if (vSheet.PROTECTED == true)
                                    {
                                        Prot = "true";
                                    }
                                    else
                                    {
                                        Prot = "false";
                                    }
                                }

                                // Cache key for the group. Only the display length is floored, so
                                // 2000.4 x 1000 and 2000.9 x 1000 share a key, while the height
                                // keeps its decimals; because the display values may be swapped,
                                // rotated sheets key by their displayed orientation.
                                String s = Convert.ToString(Math.Floor(vSheet.pLengthDisplay)) + "-" + Convert.ToString(vSheet.pHeightDisplay) + "-" + Convert.ToString(vSheet.IDMATERIAL) + "-" + Convert.ToString(vSheet.IDMATERIALTYPE) + "-" + Convert.ToString(vSheet.IDTHICKNESS) + "-" + Paint.Trim() + "-" + Prot.Trim();

                                // A cached "c1" marks the sheet and a cached "c2" removes it
                                // without querying again; "c0" leaves the sheet unmarked.
                                if (dictionaryResultSearch.Keys.Contains(s))
                                {
                                    string v = dictionaryResultSearch[s].ToString();
                                    if (v == "c1")
                                    {
                                        vSheet.ColorizeStockLimit = 1;
                                    }
                                    if (v == "c2")
                                    {
                                        ListSheet.RemoveAt(j);
                                        j--;
                                    }
                                }
                                else
                                {
                                    // Sums the quantity of all live, uncut rectangular sheets with
                                    // the same stored size, material, type, thickness and finish,
                                    // and takes the largest LowLimit among them. The stored sizes
                                    // are floored, unlike the cache key, which uses the display
                                    // values.
                                    String req = "Select max(LowLimit) as plimit,sum(Quantity) as Qte from SHEET where pLength = " + Convert.ToString(Math.Floor((double)vSheet.PLENGTH.GetValueOrDefault())) + " And pHeight = " + Convert.ToString(Math.Floor((double)vSheet.PHEIGHT.GetValueOrDefault())) +
                                        " And IdMaterial = " + vSheet.IDMATERIAL.ToString() + " And IdMaterialType = " + vSheet.IDMATERIALTYPE.ToString() + " And IdThickness = " + vSheet.IDTHICKNESS.ToString() + " And Painted = " + Paint + " And Protected = " + Prot +
                                        " And Shape = 1 And CutOff = 0 And Ghost = 0 And Quantity >= 0";

                                    using (DbDataReader SReader = CONTEXT.NewDbCommand(req).ExecuteReader())
                                    {
                                        if (SReader.HasRows)
                                        {
                                            if (SReader.Read())
                                            {
                                                // An empty aggregate (NULL in SQL) reads as 0 for
                                                // both the limit and the quantity.
                                                if (SReader["plimit"].ToString() == "")
                                                {
                                                    PLimit = 0;
                                                }
                                                else
                                                {
                                                    PLimit = Convert.ToInt32(SReader["plimit"]);
                                                }

                                                if (SReader["Qte"].ToString() == "")
                                                {
                                                    qteVide = 0;
                                                }
                                                else
                                                {
                                                    qteVide = Convert.ToInt32(SReader["Qte"]);
                                                }

                                                // The group's maximum limit overwrites this sheet's
                                                // own LowLimit in the returned object, so every
                                                // sheet in a group shows the same limit.
                                                vSheet.LOWLIMIT = PLimit;

                                                // For example, group quantity 3 with limit 5
                                                // colourises the sheet and caches "c1". Quantity 8
                                                // with limit 5 removes it and caches "c2", but only
                                                // when ChkQteSupStockMini is set. Without that flag
                                                // nothing is cached, and the next sheet with the
                                                // same key queries again.
                                                if (Convert.ToInt32(qteVide.ToString()) <= vSheet.LOWLIMIT.GetValueOrDefault())
                                                {
                                                    vSheet.ColorizeStockLimit = 1;
                                                    dictionaryResultSearch.Add(s, "c1");
                                                }
                                                else if (ChkQteSupStockMini == true)
                                                {
                                                    ListSheet.RemoveAt(j);
                                                    dictionaryResultSearch.Add(s, "c2");
                                                    j--;
                                                }
                                            }
                                            else
                                            {
                                                dictionaryResultSearch.Add(s, "c0");
                                            }
                                        }
                                        else
                                        {
                                            dictionaryResultSearch.Add(s, "c0");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Totals are written to the ref parameters only after the loop, so removed sheets
                // still count in the totals if they were processed before removal.
                SurfTotal = SurfTotalV.ToString("0.00");
                PoidsTotal = PoidsTotalV.ToString("0.00");
                StockTotal = StockTotalV.ToString("0.00");
            }

            return ListSheet;
        }

        /// <summary>
        /// Reads the associated-files folder path from the DBInfo row whose Type is
        /// "AssociedFiles"; returns an empty string when that row is missing.
        /// </summary>
        public string GetPathAssociedFiles()
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                TDBInfo Rec = CONTEXT.CNX.Query<TDBInfo>("Select StrValue from DBInfo where Type = @T", new { T = "AssociedFiles" }).FirstOrDefault();
                if (Rec == null) { return ""; }
                else return Rec.STRVALUE;
            }
        }

        /// <summary>
        /// Lists files in the associated-files folder whose names start with a sheet id and an
        /// underscore ("&lt;IdSheet&gt;_*.*"), reporting each file's name and last write time.
        /// Nothing is returned unless the folder setting is non-empty and the folder exists. Files
        /// of related sheets are gathered first, then the sheet's own files.
        /// </summary>
        public IEnumerable<TSheetFile> CBInitAssociatedFilesList(int IdSheet)
        {
            List<TSheetFile> ListeFichiersAssocies = new List<TSheetFile>();

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                // GetPathAssociedFiles opens a second context of its own, so two contexts are
                // alive at this point.
                string RefFile = GetPathAssociedFiles();
                if (RefFile != "" && Directory.Exists(RefFile))
                {
                    // Related sheets are looked up only for a positive id; with 0 or a negative id
                    // only the final pattern search runs, using that id as the file prefix.
                    if (IdSheet > 0)
                    {
                        // First group: sheets whose IdSheetRef points to this sheet, excluding the
                        // sheet itself.
                        List<TSheet> ListSheet = CONTEXT.CNX.Query<TSheet>("Select Code,IdSheet from SHEET where IdSheetRef = " + IdSheet.ToString() + " And IdSheet <> " + IdSheet.ToString()).ToList();
                        foreach (TSheet sheet in ListSheet)
                        {
                            foreach (String fichier in Directory.GetFiles(RefFile, sheet.IDSHEET.ToString() + "_*.*"))
                            {
                                TSheetFile FichierAssocie = new TSheetFile();
                                FichierAssocie.ASSOCIEFFILE = Path.GetFileName(fichier.ToString());
                                FichierAssocie.FILES_DATE = File.GetLastWriteTime(fichier);
                                ListeFichiersAssocies.Add(FichierAssocie);
                            }
                        }



                        // Second group: if this sheet has a reference sheet that still exists,
                        // collect files of every other sheet sharing that reference's Code.
                        dynamic ReferenceBA = CONTEXT.CNX.Query<dynamic>("Select IdSheetRef from SHEET where IdSheet = " + IdSheet.ToString()).FirstOrDefault();
                        if (ReferenceBA != null)
                        {
                            if (ReferenceBA.IdSheetRef != null)
                            {
                                string vIdSheetRef = ReferenceBA.IdSheetRef.ToString();
                                dynamic BodyAssociedRef = CONTEXT.CNX.Query<dynamic>("Select Code,IdSheet from SHEET where IdSheet = " + vIdSheetRef).FirstOrDefault();
                                if (BodyAssociedRef != null)
                                {
                                    string vRefCode = BodyAssociedRef.Code.ToString();
                                    List<TSheet> ListSheetCRef = CONTEXT.CNX.Query<TSheet>("Select IdSheet from SHEET where Code = @CODE And IdSheet <> " + IdSheet.ToString(), new { CODE = vRefCode }).ToList();
                                    foreach (TSheet sheet in ListSheetCRef)
                                    {
                                        foreach (String fichier in Directory.GetFiles(RefFile, sheet.IDSHEET.ToString() + "_*.*"))
                                        {
                                            TSheetFile FichierAssocie = new TSheetFile();
                                            FichierAssocie.ASSOCIEFFILE = Path.GetFileName(fichier.ToString());
                                            FichierAssocie.FILES_DATE = File.GetLastWriteTime(fichier);
                                            ListeFichiersAssocies.Add(FichierAssocie);
                                        }
                                    }
                                }
                                else
                                {
                                    // When IdSheetRef points to a sheet that no longer exists, the
                                    // sheet's own code is cut at its first dot to find siblings.
                                    // For example, "1234.2" becomes "1234" and files of the sheet
                                    // coded exactly "1234" are listed. A code that starts with a
                                    // dot, or has none, is used unchanged.
                                    dynamic SheetRef = CONTEXT.CNX.Query<dynamic>("Select Code from SHEET where IdSheet = " + IdSheet.ToString()).FirstOrDefault();
                                    if (SheetRef != null)
                                    {
                                        if (SheetRef.Code != null)
                                        {
                                            string vSheetCode = SheetRef.Code.ToString();
                                            if (vSheetCode.IndexOf(".") > 0)
                                            {
                                                vSheetCode = vSheetCode.Substring(0, vSheetCode.IndexOf("."));
                                            }

                                            List<TSheet> ListSheetRef = CONTEXT.CNX.Query<TSheet>("Select IdSheet from SHEET where Code = @CODE And IdSheet <> " + IdSheet.ToString(), new { CODE = vSheetCode }).ToList();
                                            foreach (TSheet sheet in ListSheetRef)
                                            {
                                                foreach (String fichier in Directory.GetFiles(RefFile, sheet.IDSHEET.ToString() + "_*.*"))
                                                {
                                                    TSheetFile FichierAssocie = new TSheetFile();
                                                    FichierAssocie.ASSOCIEFFILE = Path.GetFileName(fichier.ToString());
                                                    FichierAssocie.FILES_DATE = File.GetLastWriteTime(fichier);
                                                    ListeFichiersAssocies.Add(FichierAssocie);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The sheet's own files are appended last, after any related ones.
                    foreach (String fichier in Directory.GetFiles(RefFile, IdSheet.ToString() + "_*.*"))
                    {
                        TSheetFile FichierAssocie = new TSheetFile();
                        FichierAssocie.ASSOCIEFFILE = Path.GetFileName(fichier.ToString());
                        FichierAssocie.FILES_DATE = File.GetLastWriteTime(fichier);
                        ListeFichiersAssocies.Add(FichierAssocie);
                    }
                }
            }

            return ListeFichiersAssocies;
        }


        /// <summary>
        /// Builds the format choices for a sheet and returns the selected entry through
        /// FormatSelected. Returns null, and leaves FormatSelected untouched, when the material
        /// type or thickness is null. Sheet must be non-null, because its SHAPE is read before any
        /// null test.
        /// </summary>
        public List<TSheetFormat> CBInitFormat(TSheet Sheet, TMaterialType iMaterialType, TThickness iThickness, ref TSheetFormat FormatSelected)
            {
            List<TSheetFormat> dt = null;

            if (iMaterialType != null && iThickness != null)
            {
                using (DBContext CONTEXT = DBContext.GetDBContext())
                {
                    TSheetFormat Format = null;

                    // Rectangular sheets get the standard formats stored for the material, type
                    // and thickness, plus built-in sizes. Other shapes get a single label-only
                    // entry built from the display dimensions.
                    if (Sheet.SHAPE == 1)
                    {
                        dt = CONTEXT.CNX.Query<TSheetFormat>("Select * from Sheet_Format where IdMaterial = " + iMaterialType.IDMATERIAL.ToString() + " And IdMaterialType = " + iMaterialType.IDMATERIALTYPE.ToString() + " And IdThickness = " + iThickness.IDTHICKNESS.ToString() + " AND Standard = 1 Order by pLength, pheight").ToList();

                        foreach (TSheetFormat Fmt in dt)
                        {
                            Fmt.pLengthXpHeight = Fmt.PLENGTH.ToString() + " x " + Fmt.PHEIGHT.ToString();
                        }

                        float Longueur = 0;
                        float Hauteur = 0;

                        //Formats standards présents

                        for (int i = 5; i >= 1; i--)
                        {
                            bool Trouve = false;
                            switch (i)
                            {
                                case 1:
                                    {
                                        Longueur = 2000;
                                        Hauteur = 1000;
                                        break;
                                    }
                                case 2:
                                    {
                                        Longueur = 2500;
                                        Hauteur = 1250;
                                        break;
                                    }
                                case 3:
                                    {
                                        Longueur = 3000;
                                        Hauteur = 1500;
                                        break;
                                    }
                                case 4:
                                    {
                                        Longueur = 4000;
                                        Hauteur = 2000;
                                        break;
                                    }
                                case 5:
                                    {
                                        Longueur = 6000;
                                        Hauteur = 2000;
                                        break;
                                    }
                            }

                            foreach (TSheetFormat Fmt in dt)
                            {
                                if (Longueur == Fmt.PLENGTH)
                                {
                                    if (Hauteur == Fmt.PHEIGHT)
                                    {
                                        Trouve = true;
                                    }
                                }
                            }

                            if(!Trouve)
                            {
                                TSheetFormat FmtMerge = new TSheetFormat();
                                // IDSHEETFORMAT -1 marks an entry with no SHEET_FORMAT row behind
                                // it.
                                FmtMerge.IDSHEETFORMAT = -1;
                                FmtMerge.PLENGTH = Longueur;
                                FmtMerge.PHEIGHT = Hauteur;
                                FmtMerge.STANDARD = true;
                                FmtMerge.IDMATERIAL = Sheet.IDMATERIAL;
                                FmtMerge.IDMATERIALTYPE = Sheet.IDMATERIALTYPE;
                                FmtMerge.IDTHICKNESS = Sheet.IDTHICKNESS;
                                FmtMerge.pLengthXpHeight = Longueur.ToString() + " x " + Hauteur.ToString();

                                dt.Insert(0, FmtMerge);
                            }
                        }

                        if (Sheet == null)
                        {
                            Format = dt.First();
                        }

                        // Selection defaults to the first entry. The last format whose size equals
                        // the sheet's stored size wins; if none matches, a non-standard entry with
                        // the sheet's own size is appended and selected.
                        if (Format == null && dt.Count > 0)
                        {
                            bool Exist = false;

                            Format = dt.First();

                            foreach (TSheetFormat Fmt in dt)
                            {
                                if (Sheet.PLENGTH == Fmt.PLENGTH && Sheet.PHEIGHT == Fmt.PHEIGHT)
                                {
                                    Exist = true;
                                    Format = Fmt;
                                }
                            }

                            if (!Exist)
                            {
                                TSheetFormat FmtMerge = new TSheetFormat();
                                FmtMerge.IDSHEETFORMAT = -1;
                                FmtMerge.PLENGTH = Sheet.PLENGTH;
                                FmtMerge.PHEIGHT = Sheet.PHEIGHT;
                                FmtMerge.STANDARD = false;
                                FmtMerge.IDMATERIAL = Sheet.IDMATERIAL;
                                FmtMerge.IDMATERIALTYPE = Sheet.IDMATERIALTYPE;
                                FmtMerge.IDTHICKNESS = Sheet.IDTHICKNESS;
                                FmtMerge.pLengthXpHeight = Sheet.PLENGTH.ToString() + " x " + Sheet.PHEIGHT.ToString();

                                dt.Add(FmtMerge);
                                Format = dt.Last();
                            }
                        }
                    }
                    else
                    {
                        // No query is made for non-rectangular shapes. The single entry carries
                        // only its label, so its ids and sizes keep the TSheetFormat defaults.
                        dt = new List<TSheetFormat>();
                        
                        TSheetFormat FmtMerge = new TSheetFormat();
                        FmtMerge.pLengthXpHeight = Sheet.pLengthDisplay.ToString() + " x " + Sheet.pHeightDisplay.ToString();
                        


                        dt.Add(FmtMerge);
                        Format = dt.First();
                    }

                    // Assigned inside the using block and only on the path where the list was
                    // built; the null-input path above returns before this point.
                    FormatSelected = Format;
                }
            }

            return dt;
        }

        /// <summary>
        /// Reloads one sheet by vSheet's id and returns null when no row matches. It first loads
        /// the six custom field captions from DBInfo (Type "SHFieldCpt1" to "SHFieldCpt6") into
        /// static TSheet.FieldName1 to FieldName6. Those statics are shared by every TSheet, so
        /// each call updates them for all sheets.
        /// </summary>
        public TSheet GetSheet(TSheet vSheet, bool BuyPrice = false)
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                //Champs complémentaires
                List<TDBInfo> records = CONTEXT.CNX.Query<TDBInfo>("Select * from DBInfo where Type = 'SHFieldCpt1'").AsList();
                // A caption is replaced only when its DBInfo row exists, so a missing row keeps
                // whatever the static held before.
                if (records.Count > 0)
                {
                    TSheet.FieldName1 = records[0].STRVALUE;
                }

                records = CONTEXT.CNX.Query<TDBInfo>("Select * from DBInfo where Type = 'SHFieldCpt2'").AsList();
                if (records.Count > 0)
                {
                    TSheet.FieldName2 = records[0].STRVALUE;
                }

                records = CONTEXT.CNX.Query<TDBInfo>("Select * from DBInfo where Type = 'SHFieldCpt3'").AsList();
                if (records.Count > 0)
                {
                    TSheet.FieldName3 = records[0].STRVALUE;
                }

                records = CONTEXT.CNX.Query<TDBInfo>("Select * from DBInfo where Type = 'SHFieldCpt4'").AsList();
                if (records.Count > 0)
                {
                    TSheet.FieldName4 = records[0].STRVALUE;
                }

                records = CONTEXT.CNX.Query<TDBInfo>("Select * from DBInfo where Type = 'SHFieldCpt5'").AsList();
                if (records.Count > 0)
                {
                    TSheet.FieldName5 = records[0].STRVALUE;
                }

                records = CONTEXT.CNX.Query<TDBInfo>("Select * from DBInfo where Type = 'SHFieldCpt6'").AsList();
                if (records.Count > 0)
                {
                    TSheet.FieldName6 = records[0].STRVALUE.ToString();
                }

                string SQL = "Select S.IdSheet as IdSheet, SPO.POffset as POFFSET,SPO.OffsetXmax as OFFSETXMAX,SPO.OffsetXmin as OFFSETXMIN, SPO.OffsetYmax as OFFSETYMAX,SPO.OffsetYmin as OFFSETYMIN, S.SpecificOffset as SpecificOffset, S.CCPU as CCPU, S.Priority, S.SheetAngle, S.NSheetAngle, SPic.PICTURE as PictureBA, S.IdMaterial as IdMaterial,S.CODE" +
                    " As Code,S.IdMaterialType as IdMaterialType,S.IdThickness as IdThickness, M.TYPE as Material,MT.Code as MaterialType, T.Thickness as Thickness,S.PLength As pLength,S.pHeight As pHeight, S.Quantity As Quantity,S.P_LastCalculatedWeight as Weight,"+
                    "S.LastUseDate As LastUseDate, S.CutOFF As CutOFF,S.Surface as Surface, S.SensLaminage as SensLaminage,S.Scrap As Scrap,S.Shape As Shape,S.IdSupplier as IdSupplier, S.TraceabilityCode As TraceabilityCode,S.DocumentationCode As DocumentationCode,S.Painted As Painted, S.Protected As Protected, S.Localization As Localization,S.PriceKg As PriceKg, S.CreationDate As CreationDate,S.LowLimit As LowLimit,"+
                    " (P.Price*S.P_LastCalculatedWeight*S.Quantity) as PrixStock,S.PurchaiseDate As PurchaiseDate,S.Grenaille As Grenaille, SF.Field1 As Field1, SF.Field2 As Field2,S.IDCustomer as IDCustomer, C.Customer As Customer,SP.PSupplier As pSupplier,S.IdOperator as IdOperator,S.IDReference as IDReference, S.IndexNestedSheet as IndexNestedSheet,"+
                    "S.GHOST as GHOST, S.OriginalCode as OriginalCode, S.MaxWaisteIDX as MaxWaisteIDX,S.IDSheetRef as IDsheetRef, S.INNERMULTIPLICITE as INNERMULTIPLICITE, S.CUTTED as Cutted, S.SYMXY as SYMXY, S.ORDERED as ORDERED, S.ISNOTINNERSHEET as ISNOTINNERSHEET,S.PREV as PREV, S.MT as MT, S.YR as YR, S.IDPRODUCT_TEMPLATE as IDPRODUCT_TEMPLATE, S.IDPRODUCT_PROFILE as IDPRODUCT_PROFILE,S.HOLES as HOLES,SF.Field3 As Field3, SF.Field4 As Field4, SF.Field5 As Field5,SF.Field6 As Field6,SF.Comment As Comment,OP.Name as OperatorName    " 
                    + "FROM ((((((((( SHEET S LEFT OUTER JOIN MATERIAL M ON M.IDMaterial = S.IDMaterial) LEFT OUTER JOIN MATERIAL_TYPE MT ON MT.IDMaterialType = S.IDMaterialType) LEFT OUTER JOIN THICKNESS T ON T.IDThickness = S.IDThickness) "
                    + "LEFT OUTER JOIN SHEET_PICTURE SPic ON SPic.IDSHeet = S.IDSheet) LEFT OUTER JOIN PRICE P ON (P.IdMaterialType = S.IdMaterialType And P.IdThickness = S.IdThickness) ) LEFT OUTER JOIN SHEET_FIELDS SF ON SF.IdSheet = S.IdSHeet) LEFT OUTER JOIN CUSTOMERS C ON C.IdCustomer = S.IdCustomer) "
                    + "LEFT OUTER JOIN SUPPLIERS SP ON SP.IdSupplier = S.IdSupplier) LEFT OUTER JOIN OPERATOR OP ON OP.IdOperator = S.IdOperator) LEFT OUTER JOIN SHEET_SPECIFIC_OFFSETS SPO ON SPO.IdSheet = S.IdSheet WHERE S.IdSheet = @IDSHEET";
                
                // vSheet is passed as the Dapper parameter object, so @IDSHEET is bound from its
                // IDSHEET property.
                TSheet Sheet = CONTEXT.CNX.Query<TSheet>(SQL, vSheet).AsList().FirstOrDefault();
                if (Sheet != null)
                {
                    // Here ShapeValue gets the raw shape number as text, unlike GetSheets, which
                    // maps shapes to "Rect.", "Skel." and "Free".
                    Sheet.ShapeValue = Sheet.SHAPE.ToString();
                    // Display dimensions are not columns of SHEET; they are copied from the
                    // caller's object so the orientation already computed for the list is kept.
                    Sheet.pLengthDisplay = vSheet.pLengthDisplay;
                    Sheet.pHeightDisplay = vSheet.pHeightDisplay;

                    if (Sheet.SCRAP == true)
                    {
                        // QuerySingleOrDefault returns 0 when the material row is missing, so a
                        // scrap sheet then gets a price of 0.
                        float ScrapPrice = CONTEXT.CNX.QuerySingleOrDefault<float>(string.Format("Select ScrapPrice from Material where IDMaterial = {0}", Sheet.IDMATERIAL));
                        Sheet.PRICEKG = ScrapPrice;
                    }
                    else
                    {
                        if (BuyPrice == false)
                        {
                            bool IsNull = false;

                            if (Sheet.Customer == null)
                            {
                                IsNull = true;
                            }
                            else if (Sheet.Customer.Trim() == "")
                            {
                                IsNull = true;
                            }

                            // Same rule as in GetSheets, except that a missing or zero table price
                            // keeps the stored PRICEKG here instead of setting it to 0.
                            if (IsNull)
                            {
                                if (Sheet.PRICEKG > 0)
                                {
                                    float PriceKg = CONTEXT.CNX.Query<float>(string.Format("Select Price from Price where IDMaterialType = {0} and IDThickness = {1}", Sheet.IDMATERIALTYPE, Sheet.IDTHICKNESS)).FirstOrDefault();
                                    if (PriceKg > 0)
                                    {
                                        Sheet.PRICEKG = PriceKg;
                                    }
                                }
                            }
                            else
                            {
                                Sheet.PRICEKG = Sheet.PRICEKG.GetValueOrDefault();
                            }
                        }
                        else
                        {
                            Sheet.PRICEKG = Sheet.PRICEKG.GetValueOrDefault();
                        }
                    }
                    // Defaults and computed properties are refreshed only after the price is
                    // settled, so they use the final PRICEKG.
                    Sheet.SetDefaultValues(Force: false);
                    Sheet.RefreshComputedProperties();
                }

                return Sheet;
            }
        }

        /// <summary>
        /// Fetches the SHEET_GEOMETRY row by vSheet.IDSHEET through Dapper.Contrib's key lookup;
        /// the result is null when the sheet has no stored geometry.
        /// </summary>
        public TSheetGeometry GetSheetGeometry(TSheet vSheet)
        {
            TSheetGeometry Geometry = null;

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                Geometry = CONTEXT.CNX.Get<TSheetGeometry>(vSheet.IDSHEET);
            }

            return Geometry;
        }

        /// <summary>
        /// Returns the next sheet code and persists it as the DBInfo value "MaxSheetCode" before
        /// returning, so each call moves the counter forward by one. For example, a stored "41"
        /// returns "42" and stores "42".
        /// </summary>
        public string GetMaxSheetCode()
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                dynamic result;
                long MaxCode;

                GeneralRepository GS = new GeneralRepository();

                string ResultRepos = GS.LoadFromDBINFO("MaxSheetCode", "");
                // With no stored counter, the code is derived from the largest numeric code in
                // SHEET, using provider-specific SQL for SQL Server and for other (Access-style)
                // connections. Codes are treated as numeric only when those filters accept them.
                if (ResultRepos == "")
                {
                    if (CONTEXT.CNX.GetType().Name == "SqlConnection")
                    {
                        result = CONTEXT.CNX.Query<dynamic>("SELECT MAX(CONVERT(bigint,CODE)) AS le_maximum_Code From Sheet Where IsNumeric(Code) = 1 and len(code) < 20 AND SHEET.Code NOT LIKE '%.%' And SHEET.Code NOT LIKE '%[A-F]%' and SHEET.Code NOT LIKE '%-%'").FirstOrDefault();
                    }
                    else
                    {
                        result = CONTEXT.CNX.Query<dynamic>("SELECT MAX(val(CODE)) AS le_maximum_Code From Sheet Where IsNumeric(Code) AND SHEET.Code NOT LIKE '*.*'").FirstOrDefault();
                    }

                    // An empty table, or no numeric codes, starts numbering at 1; otherwise the
                    // maximum plus one is used, e.g. a highest code of 1500 gives 1501.
                    if (result == null || result.le_maximum_Code == null)
                    {
                        MaxCode = (long)1;
                    }
                    else
                    {
                        MaxCode = (long)result.le_maximum_Code;
                        MaxCode = MaxCode + 1;
                    }
                }
                else
                {
                    // The stored counter is parsed as a signed 64-bit value, so it must hold an
                    // integer within that range.
                    MaxCode = Convert.ToInt64(ResultRepos) + 1;
                }

                GS.SaveToDBINFO("MaxSheetCode", MaxCode.ToString());
                return MaxCode.ToString();
            }
        }

        /// <summary>
        /// Returns the distinct non-blank values already used in Sheet_Fields column Field1 to
        /// Field6, in sorted order, and sets oFieldString to the value to preselect.
        /// </summary>
        public IEnumerable<string> CBInitFieldList(string FieldID, TSheet Sheet, ref string oFieldString)
        {
            // FieldID is concatenated into the column name, so only "1" to "6" are accepted;
            // anything else returns an empty list and leaves oFieldString unchanged.
            if (FieldID != "1" && FieldID != "2" && FieldID != "3" && FieldID != "4" && FieldID != "5" && FieldID != "6")
            {
                return new List<string>();
            }

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                // Dapper buffers Query results by default, so the returned sequence stays readable
                // after the context is disposed below.
                IEnumerable<string> ListDistinctValues = CONTEXT.CNX.Query<string>("Select distinct Field" + FieldID + " from SHeet_Fields where ltrim(rtrim(Field" + FieldID + ")) <>'' Order by Field" + FieldID);

                //Init
                if (Sheet == null)
                {
                    // With no sheet, the first value in sort order is preselected, or oFieldString
                    // keeps its value when the column holds no non-blank values.
                    oFieldString = ListDistinctValues.FirstOrDefault() ?? oFieldString;
                }
                else
                {
                    if (FieldID == "1")
                    {
                        oFieldString = Sheet.FIELD1;
                    }
                    else if (FieldID == "2")
                    {
                        oFieldString = Sheet.FIELD2;
                    }
                    else if (FieldID == "3")
                    {
                        oFieldString = Sheet.FIELD3;
                    }
                    else if (FieldID == "4")
                    {
                        oFieldString = Sheet.FIELD4;
                    }
                    else if (FieldID == "5")
                    {
                        oFieldString = Sheet.FIELD5;
                    }
                    else if (FieldID == "6")
                    {
                        oFieldString = Sheet.FIELD6;
                    }
                }

                return ListDistinctValues;
            }
        }

        #endregion

        #region Insert methods

        /// <summary>
        /// Inserts the sheet and then its optional child rows, all on the given transaction when
        /// one is supplied, and returns the new IdSheet.
        /// </summary>
        public Int64 InsertSheet(TSheet Sheet, DbTransaction Transaction = null)
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                // Defaults and computed properties are set before the insert so the stored row
                // already carries them.
                Sheet.SetDefaultValues(Force: false);
                Sheet.RefreshComputedProperties();

                // The SHEET insert must run first: its generated key, narrowed to int, becomes the
                // IDSHEET of the sheet object and of each child row inserted after it.
                Int64 InseredID = CONTEXT.CNX.Insert<TSheet>(Sheet, Transaction);

                Sheet.IDSHEET = (int)InseredID;

                if (Sheet.Picture != null)
                {
                    Sheet.Picture.IDSHEET = (int)InseredID;
                    CONTEXT.CNX.Insert<TSheetPicture>(Sheet.Picture, Transaction);
                }

                if (Sheet.Fields != null)
                {
                    Sheet.Fields.IDSHEET = (int)InseredID;
                    CONTEXT.CNX.Insert<TSheetField>(Sheet.Fields, Transaction);
                }

                if (Sheet.Offsets != null)
                {
                    Sheet.Offsets.IDSHEET = (int)InseredID;
                    CONTEXT.CNX.Insert<TSheetSpecificOffset>(Sheet.Offsets, Transaction);
                }

                if (Sheet.GeometryBlob != null)
                {
                    Sheet.GeometryBlob.IDSHEET = (int)InseredID;
                    CONTEXT.CNX.Insert<TSheetGeometry>(Sheet.GeometryBlob, Transaction);
                }

                return InseredID;
            }
        }

        #endregion

        #region Update methods

        /// <summary>
        /// Updates SHEET and, unless OnlySheetTable is set, upserts each non-null child row.
        /// Returns false as soon as a step reports failure; later child steps are then skipped.
        /// </summary>
        public bool UpdateSheet(TSheet Sheet, DbTransaction Transaction = null, bool OnlySheetTable = false)
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                // BeginTransaction needs an open connection, so the connection is opened unless it
                // is already open or busy.
                if (CONTEXT.CNX.State != System.Data.ConnectionState.Open && CONTEXT.CNX.State != System.Data.ConnectionState.Executing && CONTEXT.CNX.State != System.Data.ConnectionState.Fetching)
                {
                    CONTEXT.CNX.Open();
                }

                bool updated = false;
                DbTransaction GlobalTransaction = Transaction;

                // A caller-supplied transaction is used as is and never committed or disposed
                // here; only a transaction created by this method is committed, rolled back or
                // disposed.
                if (GlobalTransaction == null)
                {
                    GlobalTransaction = CONTEXT.CNX.BeginTransaction();
                }

                try
                {
                    Sheet.SetDefaultValues(Force: false);
                    Sheet.RefreshComputedProperties();

                    // Dapper.Contrib's Update returns false when no row matched the key, for
                    // example when IDSHEET is 0 or refers to a deleted sheet; the child saves are
                    // then skipped.
                    updated = CONTEXT.CNX.Update(Sheet, GlobalTransaction);

                    if (Sheet.Picture != null && OnlySheetTable == false && updated)
                    {
                        Sheet.Picture.IDSHEET = Sheet.IDSHEET;
                        updated = SaveSheetPicture(Sheet.Picture, GlobalTransaction);
                    }

                    if (Sheet.Fields != null && OnlySheetTable == false && updated)
                    {
                        Sheet.Fields.IDSHEET = Sheet.IDSHEET;
                        updated = SaveSheetFields(Sheet.Fields, GlobalTransaction);
                    }

                    if (Sheet.Offsets != null && OnlySheetTable == false && updated)
                    {
                        Sheet.Offsets.IDSHEET = Sheet.IDSHEET;
                        updated = SaveSheetOffsets(Sheet.Offsets, GlobalTransaction);
                    }

                    if (Sheet.GeometryBlob != null && OnlySheetTable == false && updated)
                    {
                        Sheet.GeometryBlob.IDSHEET = Sheet.IDSHEET;
                        updated = SaveSheetGeometry(Sheet.GeometryBlob, GlobalTransaction);
                    }

                    // The method's own transaction is committed only when every step succeeded; a
                    // false result reaches the finally block uncommitted and is disposed there
                    // without a commit.
                    if (Transaction == null && GlobalTransaction != null && updated)
                    {
                        GlobalTransaction.Commit();
                    }
                }

                catch (Exception)
                {
                    // Exceptions are not rethrown: the transaction is rolled back, including one
                    // the caller supplied, and the method returns whatever updated held when the
                    // failure occurred.
                    if (GlobalTransaction != null)
                    {
                        GlobalTransaction.Rollback();
                    }
                }
                finally
                {
                    if (Transaction == null && GlobalTransaction != null)
                    {
                        GlobalTransaction.Dispose();
                        GlobalTransaction = null;
                    }
                }

                return updated;
            }
        }

        #endregion

        #region Save methodss

        /// <summary>
        /// Upserts the Sheet_Fields row keyed by fields.IDSHEET: inserts when no row exists and
        /// updates otherwise. Returns true when a row was affected.
        /// </summary>
        public bool SaveSheetFields(TSheetField fields, DbTransaction Transaction = null)
        {
            bool RecordIsSaved = false;

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                TSheetField oRecord = CONTEXT.CNX.Get<TSheetField>(fields.IDSHEET, Transaction);

                if (oRecord == null)
                {
                    // A 64-bit process on an OleDb connection uses Dapper's ?name?
                    // pseudo-positional placeholders, since OLE DB parameters are matched by
                    // position; every other case uses named @ parameters. Both forms bind the same
                    // properties.
                    if (Environment.Is64BitProcess && CONTEXT.CNX is OleDbConnection)
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into Sheet_Fields (IDSHEET,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6,COMMENT) VALUES(?IDSHEET?,?FIELD1?,?FIELD2?,?FIELD3?,?FIELD4?,?FIELD5?,?FIELD6?,?COMMENT?)", fields, Transaction) != 0;
                    }
                    else
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into Sheet_Fields (IDSHEET,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6,COMMENT) VALUES(@IDSHEET,@FIELD1,@FIELD2,@FIELD3,@FIELD4,@FIELD5,@FIELD6,@COMMENT)", fields, Transaction) != 0;
                    }
                }
                else
                {
                    RecordIsSaved = CONTEXT.CNX.Update(fields, Transaction);
                }
            }

            return RecordIsSaved;
        }

        /// <summary>
        /// Upserts the Sheet_Picture row keyed by Picture.IDSHEET, with the same placeholder choice
        /// as SaveSheetFields; returns true when a row was inserted or updated.
        /// </summary>
        public bool SaveSheetPicture(TSheetPicture Picture, DbTransaction Transaction = null)
        {
            bool RecordIsSaved = false;

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                TSheetPicture oRecord = CONTEXT.CNX.Get<TSheetPicture>(Picture.IDSHEET, Transaction);

                if (oRecord == null)
                {
                    if (Environment.Is64BitProcess && CONTEXT.CNX is OleDbConnection)
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into Sheet_Picture (IDSHEET, Picture) VALUES(?IDSHEET?,?PICTURE?)", Picture, Transaction) != 0;
                    }
                    else
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into Sheet_Picture (IDSHEET, Picture) VALUES(@IDSHEET,@PICTURE)", Picture, Transaction) != 0;
                    }
                }
                else
                {
                    RecordIsSaved = CONTEXT.CNX.Update(Picture, Transaction);
                }
            }

            return RecordIsSaved;
        }

        /// <summary>
        /// Upserts the Sheet_Geometry row keyed by Geometry.IDSHEET, using the same
        /// insert-or-update pattern and placeholder choice as the other save methods.
        /// </summary>
        public bool SaveSheetGeometry(TSheetGeometry Geometry, DbTransaction Transaction = null)
        {
            bool RecordIsSaved = false;

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                TSheetGeometry oRecord = CONTEXT.CNX.Get<TSheetGeometry>(Geometry.IDSHEET, Transaction);

                if (oRecord == null)
                {
                    if (Environment.Is64BitProcess && CONTEXT.CNX is OleDbConnection)
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into Sheet_Geometry (IDSHEET, GEOMETRY) VALUES(?IDSHEET?,?GEOMETRY?)", Geometry, Transaction) != 0;
                    }
                    else
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into Sheet_Geometry (IDSHEET, GEOMETRY) VALUES(@IDSHEET,@GEOMETRY)", Geometry, Transaction) != 0;
                    }
                }
                else
                {
                    RecordIsSaved = CONTEXT.CNX.Update(Geometry, Transaction);
                }
            }

            return RecordIsSaved;
        }

        /// <summary>
        /// Upserts the SHEET_SPECIFIC_OFFSETS row keyed by Offsets.IDSHEET; returns true when the
        /// insert affected a row or the update matched one.
        /// </summary>
        public bool SaveSheetOffsets(TSheetSpecificOffset Offsets, DbTransaction Transaction = null)
        {
            bool RecordIsSaved = false;

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                TSheetSpecificOffset oRecord = CONTEXT.CNX.Get<TSheetSpecificOffset>(Offsets.IDSHEET, Transaction);

                if (oRecord == null)
                {
                    if (Environment.Is64BitProcess && CONTEXT.CNX is OleDbConnection)
                    {
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into SHEET_SPECIFIC_OFFSETS (IDSHEET, OffsetXmin, OffsetXmax, OffsetYmin, OffsetYmax, pOffset) VALUES(?IDSHEET?,?OFFSETXMIN?,?OFFSETXMAX?,?OFFSETYMIN?,?OFFSETYMAX?,?POFFSET?)", Offsets, Transaction) != 0; 
                    }
                    else
                    {                         
                        RecordIsSaved = CONTEXT.CNX.Execute("Insert into SHEET_SPECIFIC_OFFSETS (IDSHEET, OffsetXmin, OffsetXmax, OffsetYmin, OffsetYmax, pOffset) VALUES(@IDSHEET,@OFFSETXMIN,@OFFSETXMAX,@OFFSETYMIN,@OFFSETYMAX,@POFFSET)", Offsets, Transaction) != 0;
                    }
                }
                else
                {
                    RecordIsSaved = CONTEXT.CNX.Update(Offsets, Transaction);
                }
            }

            return RecordIsSaved;
        }

        /// <summary>
        /// Always throws; links between sheets and files exist only through the "&lt;IdSheet&gt;_"
        /// file-name prefix that CBInitAssociatedFilesList searches for.
        /// </summary>
        public bool SaveSheetFiles(List<TSheetFile> Files, DbTransaction Transaction = null)
        {
            throw new NotImplementedException("Save sheet files not implemented: association made only by file naming not DB data");
        }

        #endregion

        #region Remove methods


        /// <summary>
        /// Deletes a sheet and its child rows. When IDSHEET is 0 the id is resolved from CODE: the
        /// first matching row is used, and no match yields 0, so nothing is deleted and false is
        /// returned.
        /// </summary>
        public bool RemoveSheet(TSheet SheetToRemove, DbTransaction Transaction = null)
        {
            bool Removed = false;

            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                if (CONTEXT.CNX.State != ConnectionState.Open && CONTEXT.CNX.State != ConnectionState.Executing && CONTEXT.CNX.State != ConnectionState.Fetching)
                {
                    CONTEXT.CNX.Open();
                }

                if (SheetToRemove.IDSHEET == 0 && SheetToRemove.CODE != null && SheetToRemove.CODE != "")
                {
                    SheetToRemove.IDSHEET = CONTEXT.CNX.Query<int>("Select IdSheet from Sheet where CODE = @CODE", new { CODE = SheetToRemove.CODE }, Transaction).FirstOrDefault();
                }

                if (SheetToRemove.IDSHEET != 0)
                {
                    DbTransaction GlobalTransaction = Transaction;

                    if (GlobalTransaction == null)
                    {
                        // BeginTransaction relies on the connection opened above; the six deletes
                        // then succeed or fail together.
                        GlobalTransaction = CONTEXT.CNX.BeginTransaction();
                    }

                    // Only the SHEET delete count decides the result; child deletes that find no
                    // rows do not change it.
                    int NbRemoved = CONTEXT.CNX.Execute("Delete from SHEET where IdSheet = @IDSHEET", new { IDSHEET = SheetToRemove.IDSHEET }, GlobalTransaction);
                    CONTEXT.CNX.Execute("Delete from SHEET_PICTURE where IdSheet = @IDSHEET", new { IDSHEET = SheetToRemove.IDSHEET }, GlobalTransaction);
                    CONTEXT.CNX.Execute("Delete from SHEET_GEOMETRY where IdSheet = @IDSHEET", new { IDSHEET = SheetToRemove.IDSHEET }, GlobalTransaction);
                    CONTEXT.CNX.Execute("Delete from SHEET_FIELDS where IdSheet = @IDSHEET", new { IDSHEET = SheetToRemove.IDSHEET }, GlobalTransaction);
                    CONTEXT.CNX.Execute("Delete from SHEET_SPECIFIC_OFFSETS where IdSheet = @IDSHEET", new { IDSHEET = SheetToRemove.IDSHEET }, GlobalTransaction);
                    CONTEXT.CNX.Execute("Delete from SHEET_FILES where IdSheet = @IDSHEET", new { IDSHEET = SheetToRemove.IDSHEET }, GlobalTransaction);

                    // A caller-supplied transaction is left for the caller to commit; Removed then
                    // reports the SHEET delete count even though nothing is committed yet.
                    if (Transaction == null)
                    {
                        GlobalTransaction.Commit();
                    }

                    if (NbRemoved > 0)
                    {
                        Removed = true;
                    }

                    if (GlobalTransaction != null && Transaction == null)
                    {
                        GlobalTransaction.Dispose();
                    }
                }
            }

            return Removed;
        }

        #endregion




        /// <summary>
        /// Saves the six custom fields and the comment for IdSheet outside any transaction. Returns
        /// an object holding the Execute row count (int) after an insert, or the Update result
        /// (bool) after an update.
        /// </summary>
        public object SaveSheetFields(int IdSheet, string Field1String, string Field2String, string Field3String, string Field4String, string Field5String, string Field6String, string Comment)
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                List<TSheetField> fields = new List<TSheetField>();
                TSheetField fc;
                object ResultatSQL;
                // An existing row is reused so its key is kept for the Contrib Update; without
                // one, a new record is keyed by IdSheet.
                fields = CONTEXT.CNX.Query<TSheetField>("Select * from Sheet_Fields where IdSheet = " + IdSheet.ToString()).AsList();

                if (fields.Count == 0)
                {
                    fc = new TSheetField();
                    fc.IDSHEET = IdSheet;
                }
                else
                {
                    fc = fields[0];
                }

                fc.FIELD1 = Field1String;
                fc.FIELD2 = Field2String;
                fc.FIELD3 = Field3String;
                fc.FIELD4 = Field4String;
                fc.FIELD5 = Field5String;
                fc.FIELD6 = Field6String;
                fc.COMMENT = Comment;

                // Null inputs are stored as empty strings, so the row never holds NULL in these
                // columns; CBInitFieldList already leaves out blank values.
                if (fc.FIELD1 == null) { fc.FIELD1 = ""; }
                if (fc.FIELD2 == null) { fc.FIELD2 = ""; }
                if (fc.FIELD3 == null) { fc.FIELD3 = ""; }
                if (fc.FIELD4 == null) { fc.FIELD4 = ""; }
                if (fc.FIELD5 == null) { fc.FIELD5 = ""; }
                if (fc.FIELD6 == null) { fc.FIELD6 = ""; }
                if (fc.COMMENT == null) { fc.COMMENT = ""; }

                if (fields.Count == 0)
                {
                    if (Environment.Is64BitProcess && CONTEXT.CNX is OleDbConnection)
                    {
                        ResultatSQL = CONTEXT.CNX.Execute("Insert into Sheet_Fields (IDSheet,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6,COMMENT) VALUES(?IDSHEET?,?FIELD1?,?FIELD2?,?FIELD3?,?FIELD4?,?FIELD5?,?FIELD6?,?COMMENT?)", fc);
                    }
                    else
                    {
                        ResultatSQL = CONTEXT.CNX.Execute("Insert into Sheet_Fields (IDSheet,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6,COMMENT) VALUES(@IDSHEET,@FIELD1,@FIELD2,@FIELD3,@FIELD4,@FIELD5,@FIELD6,@COMMENT)", fc);
                    }
                }
                else
                {
                    ResultatSQL = CONTEXT.CNX.Update(fc);
                }

                return ResultatSQL;
            }
        }
        /// <summary>
        /// Writes the sheet's specific offsets only when SPECIFICOFFSET is true, inserting the row
        /// if it is missing and updating it otherwise; nothing is reported back.
        /// </summary>
        public void SaveSheetOffsets(TSheet Sheet)
        {
            if (Sheet.SPECIFICOFFSET == true)
            {
                using (DBContext CONTEXT = DBContext.GetDBContext())
                {
                    List<TSheetSpecificOffset> Offsets = new List<TSheetSpecificOffset>();
                    TSheetSpecificOffset Offset ;

                    Offsets = CONTEXT.CNX.Query<TSheetSpecificOffset>("Select * from SHEET_SPECIFIC_OFFSETS where IdSheet = " + Sheet.IDSHEET.ToString()).ToList();

                    if (Offsets.Count == 0)
                    {
                        Offset = new TSheetSpecificOffset();
                    }
                    else
                    {
                        Offset = Offsets[0];
                    }

                    Offset.IDSHEET = Sheet.IDSHEET;
                    // Convert.ToSingle turns null offsets into 0, so missing values are stored as
                    // 0.
                    Offset.OFFSETXMIN = Convert.ToSingle(Sheet.OFFSETXMIN);
                    Offset.OFFSETXMAX = Convert.ToSingle(Sheet.OFFSETXMAX);
                    Offset.OFFSETYMIN = Convert.ToSingle(Sheet.OFFSETYMIN);
                    Offset.OFFSETYMAX = Convert.ToSingle(Sheet.OFFSETYMAX);
                    Offset.POFFSET = Convert.ToSingle(Sheet.POFFSET);
                    
                    
                    if (Offsets.Count == 0)
                    {
                        // Numbers are written with the invariant culture so the decimal separator
                        // is always a dot, e.g. 1.5 rather than "1,5", whatever the machine's
                        // regional settings.
                        CONTEXT.CNX.Execute("Insert into SHEET_SPECIFIC_OFFSETS (IDSHEET,OFFSETXMIN,OFFSETXMAX,OFFSETYMIN,OFFSETYMAX,POFFSET) VALUES(" + Offset.IDSHEET.ToString() + ",'" + Convert.ToString(Offset.OFFSETXMIN, CultureInfo.InvariantCulture) + "','" + Convert.ToString(Offset.OFFSETXMAX, CultureInfo.InvariantCulture) + "','" + Convert.ToString(Offset.OFFSETYMIN, CultureInfo.InvariantCulture) + "','" + Convert.ToString(Offset.OFFSETYMAX, CultureInfo.InvariantCulture) + "','" + Convert.ToString(Offset.POFFSET, CultureInfo.InvariantCulture) + "')");
                    }
                    else
                    {
                        CONTEXT.CNX.Execute("Update SHEET_SPECIFIC_OFFSETS set OFFSETXMIN = " + Convert.ToString(Offset.OFFSETXMIN, CultureInfo.InvariantCulture) + ",OFFSETXMAX = " + Convert.ToString(Offset.OFFSETXMAX, CultureInfo.InvariantCulture) + ",OFFSETYMIN = " + Convert.ToString(Offset.OFFSETYMIN, CultureInfo.InvariantCulture) + ",OFFSETYMAX = " + Convert.ToString(Offset.OFFSETYMAX, CultureInfo.InvariantCulture) + ",POFFSET = " + Convert.ToString(Offset.POFFSET, CultureInfo.InvariantCulture) + " Where IDSHEET = " + Offset.IDSHEET.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Applies an entered length and height as text. The five built-in sizes (2000x1000,
        /// 2500x1250, 3000x1500, 4000x2000, 6000x2000) are matched as exact strings, and for them
        /// nothing changes, not even the sheet's dimensions. Any other size may create or reflag a
        /// SHEET_FORMAT row and then becomes the sheet's rounded size.
        /// </summary>
        public void SheetFormatValidate(TSheet Sheet, string TLongueur, string THauteur, bool ChkFormatStd)
        {
            if (!(TLongueur == "2000" && THauteur == "1000") &&
                !(TLongueur == "2500" && THauteur == "1250") &&
                !(TLongueur == "3000" && THauteur == "1500") &&
                !(TLongueur == "4000" && THauteur == "2000") &&
                !(TLongueur == "6000" && THauteur == "2000"))
            {
                using (DBContext CONTEXT = DBContext.GetDBContext())
                {
                    // Only the first matching format row is considered, even if several rows share
                    // the material, type, thickness and size.
                    List<TSheetFormat> Formats = CONTEXT.CNX.Query<TSheetFormat>("Select * from SHEET_FORMAT where IDMaterial = " + Sheet.IDMATERIAL.ToString() + " AND IDMaterialType = " + Sheet.IDMATERIALTYPE.ToString() + " AND IDThickness = " + Sheet.IDTHICKNESS.ToString() + " And pLength = @PLENGTH AND pHeight = @PHEIGHT", new { PLENGTH = Convert.ToDouble(TLongueur), PHEIGHT = Convert.ToDouble(THauteur) }).ToList();
                    if (Formats.Count > 0)
                    {
                        // When the stored standard flag differs from the checkbox, the row is
                        // updated and the sheet references it; when they already agree,
                        // IDREFERENCE is left unchanged.
                        if (ChkFormatStd != Formats[0].STANDARD)
                        {
                            Sheet.IDREFERENCE = Formats[0].IDSHEETFORMAT;
                            Formats[0].STANDARD = ChkFormatStd;
                            CONTEXT.CNX.Update(Formats);
                        }
                    }
                    else
                    {
                        // A new SHEET_FORMAT row is created only when the size is to be standard;
                        // its generated id becomes the sheet's IDREFERENCE.
                        if (ChkFormatStd == true)
                        {
                            TSheetFormat SheetFormat = new TSheetFormat();
                            SheetFormat.IDMATERIAL = Sheet.IDMATERIAL;
                            SheetFormat.IDMATERIALTYPE = Sheet.IDMATERIALTYPE;
                            SheetFormat.IDTHICKNESS = Sheet.IDTHICKNESS;
                            SheetFormat.PLENGTH = (float)Math.Round(Convert.ToDouble(TLongueur));
                            SheetFormat.PHEIGHT = (float)Math.Round(Convert.ToDouble(THauteur));
                            SheetFormat.STANDARD = ChkFormatStd;
                            Sheet.IDREFERENCE = Convert.ToInt32(CONTEXT.CNX.Insert(SheetFormat));
                        }
                    }
                }

                // Sizes are rounded to whole units, e.g. "1500.6" and "750.2" give 1501 and 750,
                // and the display dimensions are reset to match, dropping any swap made for
                // rotation.
                Sheet.PLENGTH = (float)Math.Round(Convert.ToDouble(TLongueur));
                Sheet.PHEIGHT = (float)Math.Round(Convert.ToDouble(THauteur));

                Sheet.pLengthDisplay = (double)Sheet.PLENGTH;
                Sheet.pHeightDisplay = (double)Sheet.PHEIGHT;
            }
        }


        public bool IsNested(TSheet Sheet)
        {
            using (DBContext CONTEXT = DBContext.GetDBContext())
            {
                dynamic i = CONTEXT.CNX.Query<dynamic>("Select IDNestedSheet From NESTED_SHEET where IDSheet = @IDSHEET and SkeletonHide = 0 ", Sheet);

                if (i == null)
                {
                    return false;
                }

                // Dapper's buffered Query returns a list, so Count is the number of matching
                // nesting rows and 0 means the sheet is not nested.
                if (i.Count <= 0)
                {
                    return false;
                }

            }

            return true;
        }
    }
}
