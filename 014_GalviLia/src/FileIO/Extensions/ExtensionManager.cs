/*
 * Keeps a table of file extensions, each mapped to a descriptor that holds its category, display
 * text, filter pattern, filter index and whether it can be saved. It turns that table into
 * pipe-separated file dialog filter strings. SetContext sets two flags, and PopulateDicExtensions
 * reads them to decide which optional groups of extensions go into the table. GetExtensions and
 * GetSaveExtensions rebuild the table on every call, while the Is* checks and GetExtensionDesc
 * build it only when it does not exist yet. A SetContext change therefore reaches those lookups
 * only after one of the rebuilding calls. Lookups lower-case their argument but keep any dot, and
 * no key has a dot, so ".dxf" finds nothing.
 */
using IxreZa;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.FileIO.Extensions
{
    public class ExtensionManager
    {
        /// <summary>
        /// Null until the first build. Keys are single lower-case extensions. An entry covering
        /// several extensions, such as "nc;nc1", is one descriptor shared by each alias key. The
        /// extra "dxf;dwg" key holds the combined CAD group.
        /// </summary>
        Dictionary<string, ExtensionDesc> DicExtensions;

        /// <summary>
        /// Set from bit value 2 of the SetContext argument; when true, the build adds geo, nc/nc1
        /// and dwf.
        /// </summary>
        public bool IndGEO { get; private set; }

        /// <summary>
        /// Set from bit value 4; when true, the build adds metafile, vector graphics, STEP, IGES,
        /// OBJ and the bitmap formats.
        /// </summary>
        public bool IndLET { get; private set; }

        public string FilterString
        {
            get
            {
                // The all-files entry is the starting tail, so it ends up last in the finished
                // string; its label comes from the default settings' text lookup.
                var FilterStr = IxreZa.IxreZa.DefaultSettings.GetText(823) + " (*.*)|*.*";
                var allExtensions = GetExtensions();
                // Each item is prepended, which reverses the order again, so reversing first keeps
                // the list order. Example: items A, B become B, A; the loop gives "B|b|All" and
                // then "A|a|B|b|All".
                allExtensions.Reverse();
                foreach (var item in allExtensions)
                {
                    FilterStr = $"{item.Description}|{item.Filter}|{FilterStr}";
                }
                return FilterStr;
            }
        }

        public string SaveFilterString
        {
            get
            {
                // Starting empty means each prepend leaves a trailing "|"; this string has no
                // all-files entry.
                var FilterStr = "";
                var allExtensions = GetSaveExtensions();
                allExtensions.Reverse();
                foreach (var item in allExtensions)
                {
                    FilterStr = $"{item.Description}|{item.Filter}|{FilterStr}";
                }

                // Example: a single item gives "D|f|", and the trim turns it into "D|f". The list
                // is never empty because GetSaveExtensions always appends the SVG entry.
                if (FilterStr.EndsWith("|"))
                {
                    FilterStr = FilterStr.Substring(0, FilterStr.Length - 1);
                }
                return FilterStr;
            }
        }

        public string GetSubFilterString(params ExtensionCategories[] categories)
        {
            var FilterStr = IxreZa.IxreZa.DefaultSettings.GetText(823) + " (*.*)|*.*";
            // A null array gives only the all-files entry, and so does an empty one, since no
            // category then matches.
            if (categories == null) return FilterStr;
            var allExtensions = GetExtensions().Where(x => categories.Contains(x.Category));
            // Items are visited in ascending extension order but prepended, so the finished string
            // lists them in descending order. Example: "bmp" then "png" produce "png…|bmp…|All…".
            foreach (var item in allExtensions.OrderBy(x=> x.Extension))
            {
                FilterStr = $"{item.Description}|{item.Filter}|{FilterStr}";
            }
            return FilterStr;
        }

        /// <summary>
        /// True only when the lower-cased extension is a key whose descriptor has the bitmap
        /// category. Unknown extensions return false, and a null argument throws at ToLower. The
        /// other category checks below follow the same pattern.
        /// </summary>
        public bool IsBitmap(string Extension)
        {
            bool gotResult = false;
            // Builds only on first use; a later SetContext does not rebuild the table here.
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecBITMAP)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool Is3D(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ec3D)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsPDF(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecPDF)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsDSTV(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecDSTV)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsVectorGfx(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecVECTOR_GRAPHICS)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsGeo(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                // The CAM category holds both geo and xy, so the name is compared too. geo is a
                // key only if IndGEO was set at build time.
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecCAM && Extension.ToLower() == "geo")
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsSvg(string Extension)
        {
            bool gotResult = false;
            // Compares the name directly without the table, because svg is never a table key and
            // only appears as an appended save entry.
            if (Extension.ToLower() == "svg")
                gotResult = true;
            return gotResult;
        }

        public bool IsXY(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                // xy is added in every context, so this is true for "xy" whatever the flags.
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecCAM && Extension.ToLower() == "xy")
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsMetaFile(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecMETAFILE)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsDWF(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecDWF)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsGCode(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecGCODE)
                    gotResult = true;
            }
            return gotResult;
        }

        public bool IsCAD(string Extension)
        {
            bool gotResult = false;
            if (DicExtensions == null)
                PopulateDicExtensions();
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                if (DicExtensions[Extension.ToLower()].Category == ExtensionCategories.ecCAD)
                    gotResult = true;
            }
            return gotResult;
        }

        /// <summary>
        /// Each flag is cleared and then set from its bit, so a call fully replaces the previous
        /// context. Example: 6 sets both flags, 2 sets only IndGEO, 1 sets neither.
        /// </summary>
        public void SetContext(int Context)
        {
            IndGEO = false;
            if ((Context & 2) == 2)
                IndGEO = true;
            IndLET = false;
            if ((Context & 4) == 4)
                IndLET = true;
        }

        public List<ExtensionDesc> GetExtensions()
        {
            PopulateDicExtensions();
            // Alias keys share one descriptor whose Extension lists every alias, so grouping by
            // Extension and keeping the first collapses them into one item, in order of first
            // appearance.
            return DicExtensions.GroupBy(x => x.Value.Extension).Select(x => x.First().Value).ToList();
        }

        public List<ExtensionDesc> GetSaveExtensions()
        {
            PopulateDicExtensions();
            // Only descriptors built with CanSave true pass: dxf, dwg, pdf and, when IndGEO is
            // set, geo.
            var output = DicExtensions.Where(x => x.Value.CanSave).GroupBy(x => x.Value.Extension).Select(x => x.First().Value).ToList();
            // SVG exists only in this list, so the table lookups and GetExtensionDesc do not know
            // it. Its Filterindex is the count before adding plus one; for example, the three save
            // entries present with IndGEO off give it 4.
            output.Add(new ExtensionDesc() { CanSave = true, Category = ExtensionCategories.ecVECTOR_GRAPHICS, Description = "Scalable vector graphics (*.svg)", Extension = ".svg", Filter = "*.svg", Filterindex = (output.Count() + 1) });
            return output;
        }

        public ExtensionDesc GetExtensionDesc(string Extension)
        {
            ExtensionDesc Output = null;
            if (DicExtensions == null)
                PopulateDicExtensions();
            // Returns null when the lower-cased extension is not a key.
            if (DicExtensions.ContainsKey(Extension.ToLower()))
            {
                Output = DicExtensions[Extension.ToLower()];
            }
            return Output;
        }

        void PopulateDicExtensions()
        {
            // A fresh dictionary on every call keeps Add from throwing on keys left by an earlier
            // build, and it picks up the current flags.
            DicExtensions = new Dictionary<string, ExtensionDesc>();

            // i is the filter index. It grows once per descriptor, not per key, so aliases share
            // an index. Example: with both flags off, the indexes run dxf 1, dwg 2, dxf;dwg 3, pdf
            // 4, 3d 5, stl 6, bak 7, xy 8.
            int i = 1;
            DicExtensions.Add("dxf", GetNewExtension("dxf", "DXF Drawing", ExtensionCategories.ecCAD, i, true));
            i++;
            DicExtensions.Add("dwg", GetNewExtension("dwg", "Autocad DWG", ExtensionCategories.ecCAD, i, true));
            i++;
            // The group key contains a semicolon, so a single-extension lookup never returns it,
            // but it does appear in the filter lists.
            DicExtensions.Add("dxf;dwg", GetNewExtension("dxf;dwg", "CAD Drawings", ExtensionCategories.ecEXTENSION_GROUP, i));
            i++;
            DicExtensions.Add("pdf", GetNewExtension("pdf", "Adobe portable document format", ExtensionCategories.ecPDF, i, true));
            i++;
            if (IndGEO)
            {
                DicExtensions.Add("geo", GetNewExtension("geo", "TRUMPF GEO", ExtensionCategories.ecCAM, i, true));
                i++;
                DicExtensions.Add("nc", GetNewExtension("nc;nc1", "DSTV", ExtensionCategories.ecDSTV, i));
                // Alias key for the same instance; Add throws on a repeated key, so each alias
                // must be distinct across all groups.
                DicExtensions.Add("nc1", DicExtensions["nc"]);
                i++;
                DicExtensions.Add("dwf", GetNewExtension("dwf", "Design web format", ExtensionCategories.ecDWF, i));
                i++;
            }
            if (IndLET)
            {
                DicExtensions.Add("wmf", GetNewExtension("wmf;emf", "Metafile", ExtensionCategories.ecMETAFILE, i));
                DicExtensions.Add("emf", DicExtensions["wmf"]);
                i++;
                DicExtensions.Add("ps", GetNewExtension("ps;eps;ai", "Vector graphics", ExtensionCategories.ecVECTOR_GRAPHICS, i));
                DicExtensions.Add("eps", DicExtensions["ps"]);
                DicExtensions.Add("ai", DicExtensions["ps"]);
                i++;
                DicExtensions.Add("step", GetNewExtension("step;stp", "3D STEP", ExtensionCategories.ec3D, i));
                DicExtensions.Add("stp", DicExtensions["step"]);
                i++;
                DicExtensions.Add("iges", GetNewExtension("iges;igs", "3D IGES", ExtensionCategories.ec3D, i));
                DicExtensions.Add("igs", DicExtensions["iges"]);
                i++;
                DicExtensions.Add("obj", GetNewExtension("obj", "3D Wavefront OBJ", ExtensionCategories.ec3D, i));
                i++;
            }
            // 3d and stl are added in every context.
            DicExtensions.Add("3d", GetNewExtension("3d", "3D Logitrace", ExtensionCategories.ec3D, i));
            i++;
            DicExtensions.Add("stl", GetNewExtension("stl", "3D Stereolithography STL", ExtensionCategories.ec3D, i));
            i++;
            if (IndLET)
            {
                DicExtensions.Add("bmp", GetNewExtension("bmp", "Bitmap image", ExtensionCategories.ecBITMAP, i));
                i++;
                DicExtensions.Add("jpeg", GetNewExtension("jpeg;jpg", "JPEG image", ExtensionCategories.ecBITMAP, i));
                DicExtensions.Add("jpg", DicExtensions["jpeg"]);
                i++;
                DicExtensions.Add("png", GetNewExtension("png", "Portable Network Graphics", ExtensionCategories.ecBITMAP, i));
                i++;
                DicExtensions.Add("gif", GetNewExtension("gif", "Graphic interchange format", ExtensionCategories.ecBITMAP, i));
                i++;
                DicExtensions.Add("tiff", GetNewExtension("tiff;tif", "Tagged Image File Format", ExtensionCategories.ecBITMAP, i));
                DicExtensions.Add("tif", DicExtensions["tiff"]);
                i++;
                DicExtensions.Add("pcx", GetNewExtension("pcx", "Personal Computer Exchange", ExtensionCategories.ecBITMAP, i));
                i++;
            }
            // bak and xy are added in every context; xy shares the CAM category with geo.
            DicExtensions.Add("bak", GetNewExtension("bak", "Galvalia Backup", ExtensionCategories.ecCAD, i));
            i++;
            DicExtensions.Add("xy", GetNewExtension("xy", "XY", ExtensionCategories.ecCAM, i));
            i++;
        }

        /// <summary>
        /// CanSave defaults to false, so only entries that pass true appear in the save lists.
        /// </summary>
        public ExtensionDesc GetNewExtension(string inExtension, string inDescription, ExtensionCategories inCategory, int inFilterIndex, bool CanSave = false)
        {
            var ed = new ExtensionDesc()
            {
                Extension = inExtension,
                Description = inDescription,
                Category = inCategory,
                Filterindex = inFilterIndex,
                CanSave = CanSave
            };

            // The two builders run after the initializer has assigned every field.
            ed.BuildDescriptionString();
            ed.BuildFilterString();
            return ed;
        }
    }
}
