/*
 * Holds per-surface contour statistics, reads and writes the line-based QLU part list, exports the
 * same part list to CSV and XML, and runs two auto-save helpers. ReadQLU walks a QLU file one line
 * at a time. It builds a PartDetectionTreeItem per Part block, groups the items per F3DFile block,
 * and hands any Welding block to a nested parser that reads on from the same StreamReader.
 * ExportToQLU goes the other way: lines from PartDetection.AddInfos and from Export for each
 * welding pair are gathered into string lists that WriteQLU writes as F3DFile groups.
 * AutoLUFSaveManager serializes the design to one fixed file, skipping checked calls within a
 * minute of the first, while AutoQLUSaveManger delays a QLU export until two seconds after the
 * last change and can flush it at once. Both auto-save classes keep their state in static fields,
 * and the QLU path is null before Init and after Reset.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using log4net;

using DraleRix;

using ZalnoBex;

using UnfoldFileFormat.AI;

using UnfoldSettings;
using System;
using System.Windows.Forms;

namespace UnfoldFileFormat
{
  /// <summary>
  /// Pairs a CustomEntity with statistics for its outer contour and for each of its inner contours.
  /// </summary>
  public class SurfaceStatistics
  {
    public CustomEntity _ce;
    /// <summary>
    /// Statistics of the outer boundary, built from the entity's ExtEdges.
    /// </summary>
    public ContourStatistics _EXTContour;
    /// <summary>
    /// One entry per curve in IntLCCEdges, in that collection's order.
    /// </summary>
    public List<ContourStatistics> _lIntContours;

    public SurfaceStatistics(CustomEntity ce)
    {
      // All three fields are set together, so with a null entity every field stays null.
      if (ce != null)
      {
        _ce = ce;
        _EXTContour = new ContourStatistics(ce.ExtEdges);
        _lIntContours = new List<ContourStatistics>();
        foreach (CompositeCurve entity in ce.IntLCCEdges)
        {
          _lIntContours.Add(new ContourStatistics(entity));
        }
      }
    }
        /// <summary>
        /// Only the wrapped entities are compared, through CustomEntity.AreSimilar; the contour
        /// statistics play no part. Returns false when this object holds no entity or the candidate
        /// is null.
        /// </summary>
        public bool AreSimilar(SurfaceStatistics candidate)
        {
            return _ce != null && candidate != null && _ce.AreSimilar(candidate._ce);
        }

    }

    /// <summary>
    /// Static reading and writing of part lists: the QLU text form, read back by ReadQLU, and
    /// one-way CSV and XML exports.
    /// </summary>
    public static class ExportManager
    {
        /// <summary>
        /// Fills lFiles with every F3DFilename value and llPdti with one list of parts per closed
        /// F3DFile block; both come back empty when the file does not exist. Block markers such as
        /// &lt;Part&gt; are matched only at the very start of a line, and every other line is split
        /// by StringProcess.ParseXML into a tag and a value.
        /// </summary>
        public static void ReadQLU(string sQLUFileName, out List<string> lFiles, out List<List<PartDetectionTreeItem>> llPdti)
        {
            lFiles = new List<string>();
            llPdti = new List<List<PartDetectionTreeItem>>();

            string sLine;
            string sTag = null, sValue = null;

            if (File.Exists(sQLUFileName))
            {
                using (StreamReader sr = new StreamReader(sQLUFileName, Encoding.Default))
                {
                    List<PartDetectionTreeItem> lTreeItem = null;
                    PartDetectionTreeItem pdti = null;

                    // Per-part values held until </Part>, where they are applied together; -1 and
                    // null are their values when the part has no such tag.
                    int iCarriageSectionIndex = -1;
                    int iProductProfileIndex = -1;
                    string sPTType = null;
                    // Not reset at <Part>, so a part with no COMPUTEUNFOLD line takes the value of
                    // the part before it, and false at the start of the file.
                    bool bCompute = false;

                    while (!sr.EndOfStream)
                    {
                        sLine = sr.ReadLine();

                        // An F3DFile block opens a fresh group; parts are kept only after one has
                        // been opened, since </Part> needs lTreeItem.
                        if (sLine.StartsWith("<F3DFile>"))
                        {
                            lTreeItem = new List<PartDetectionTreeItem>();
                        }
                        else if (sLine.StartsWith("</F3DFile>"))
                        {
                            // The group is stored when its block closes, so a file cut off before
                            // </F3DFile> does not return its last group.
                            if (lTreeItem != null)
                            {
                                llPdti.Add(lTreeItem);
                            }
                        }
                        else if (sLine.StartsWith("<Part>"))
                        {
                            // Clears the product-template indexes, the type and the current item,
                            // so none of them carries over from the previous part.
                            iCarriageSectionIndex = -1;
                            iProductProfileIndex = -1;
                            sPTType = null;
                            pdti = null;
                        }
                        else if (sLine.StartsWith("</Part>"))
                        {
                            // A part with neither a BlockName nor a PartName line has no item and
                            // is dropped.
                            if (lTreeItem != null && pdti != null)
                            {
                                // Each part gets its own list of entries, each built by the
                                // ProductTemplateEntry constructor from PartDetection's shared
                                // model entries, before the model type is configured.
                                pdti.ModelEntries = new List<ProductTemplateEntry>();
                                foreach (ProductTemplateEntry pte in PartDetection._lModelEntries)
                                {
                                    pdti.ModelEntries.Add(new ProductTemplateEntry(pte));
                                }

                                // Applied here rather than when the tags are read, so
                                // IdProductTemplate, IdProductProfile and PPType may come in any
                                // order within the part.
                                pdti.ConfigureSelectedModelType(iCarriageSectionIndex, iProductProfileIndex, sPTType);
                                pdti.ComputeUnfold = bCompute;
                                lTreeItem.Add(pdti);
                            }
                        }
                        else if (sLine.StartsWith("<Welding>"))
                        {
                            // ParseWelding reads on from the same reader through </Welding>, so
                            // the lines of a welding block never reach this loop.
                            WeldingObjectsPair pair = ParseWelding(sr);
                            if (pair != null)
                            {
                                // Each pair read is registered with AIManager directly and is not
                                // tied to the current part or group.
                                UnfoldFileFormat.AI.AIManager.AddWelding(pair);
                            }
                        }
                        else
                        {
                            // Any line not matched above is split here, and a tag not listed below
                            // is ignored.
                            StringProcess.ParseXML(sLine, out sTag, out sValue);

                            if (sTag == "F3DFilename")
                            {
                                lFiles.Add(sValue);
                            }
                            else if (sTag == "BlockName")
                            {
                                // A BlockName line starts a new item even when the part already
                                // has one, replacing it.
                                pdti = new PartDetectionTreeItem(sValue);
                            }
                            else if (sTag == "PartName")
                            {
                                // PartName starts a part only when no BlockName came before it
                                // in the same part; otherwise the name becomes that part's alias.
                                if (pdti == null)
                                {
                                    pdti = new PartDetectionTreeItem(sValue);
                                }
                                else
                                {
                                    pdti.AliasName = sValue;
                                }
                            }
                            else if (sTag == "UnfoldedFilename")
                            {
                            }
                            else if (sTag == "Quantity")
                            {
                                if (pdti != null)
                                {
                                    // int.Parse throws FormatException on a non-integer value, and
                                    // the exception leaves ReadQLU.
                                    pdti.Quantity = int.Parse(sValue);
                                }
                            }
                            else if (sTag == "Thickness")
                            {
                                if (pdti != null)
                                {
                                    pdti.SheetThickness = StringProcess.GetDouble(sValue);
                                }
                            }
                            else if (sTag == "IdMaterial")
                            {
                                if (pdti != null)
                                {
                                    // The part gets its own list built from the material settings,
                                    // and the chosen material is then looked up by id within that
                                    // list, so SelectedMaterialType is one of the part's own
                                    // entries.
                                    List<MaterialEntry> _lMaterialEntry = SettingsManager.GetMaterialSettings();
                                    pdti.MaterialEntries = new List<MaterialEntry>();
                                    foreach (MaterialEntry me in _lMaterialEntry)
                                    {
                                        pdti.MaterialEntries.Add(new MaterialEntry(me));
                                    }

                                    pdti.SelectedMaterialType = SettingsManager.GetMaterialEntry(int.Parse(sValue), pdti.MaterialEntries);
                                }
                            }
                            else if (sTag == "IdMaterialType")
                            {
                                // A tone id counts only after IdMaterial has selected a material;
                                // one that comes earlier is ignored.
                                if (pdti != null && pdti.SelectedMaterialType != null)
                                {
                                    pdti.SelectedMaterialToneIndex = SettingsManager.GetMaterialToneEntryIndex(int.Parse(sValue), pdti.SelectedMaterialType, true);
                                }
                            }
                            else if (sTag == "IdProductTemplate")
                            {
                                if (pdti != null)
                                {
                                    // Stored only when an item exists, while IdProductProfile and
                                    // PPType below are stored in any case; all three are cleared
                                    // at the next <Part>.
                                    iCarriageSectionIndex = int.Parse(sValue);
                                }
                            }
                            else if (sTag == "PTDesignation")
                            {
                            }
                            else if (sTag == "IdProductProfile")
                            {
                                iProductProfileIndex = int.Parse(sValue);
                            }
                            else if (sTag == "PPType")
                            {
                                sPTType = sValue;
                            }
                            else if (sTag == "LENGTH")
                            {
                                if (pdti != null)
                                {
                                    pdti.ProductLength = StringProcess.GetDouble(sValue);
                                }
                            }
                            else if (sTag == "COMPUTEUNFOLD")
                            {
                                if (pdti != null)
                                {
                                    // Only the exact text "true" gives true; "True" or any other
                                    // text gives false.
                                    bCompute = (sValue == "true");
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Writes each inner list as one F3DFile block. Its first string is the model file name,
        /// escaped into an F3DFilename line, and the rest follow as lines. Nothing is written when
        /// either argument is null or the folder has no write access rights, and any file of that
        /// name is deleted first.
        /// </summary>
        public static void WriteQLU(string sQLUFileName, List<List<string>> lQLUFiles)
        {
            if (sQLUFileName != null && lQLUFiles != null)
            {
                LogCustomManager.WriteLog("Write QLU file: Open", true);
                LogCustomManager.WriteLog("Write QLU file: " + sQLUFileName, true);

                if (!FileManagement.UserHasDirectoryWriteAccessRights(StringProcess.GetFolder(sQLUFileName))) return;

                FileManagement.Delete(sQLUFileName);

                // Written in code page 1252, replacing the old file.
                using (StreamWriter sw = new StreamWriter(sQLUFileName, false, Encoding.GetEncoding(1252)))
                {
                    sw.WriteLine("<UnfoldXML>");
                    sw.WriteLine("<Comment>Quotation List Unfolded-Files - Logitrace Unfold - 2014-2025 Bralerix</Comment>");
                    sw.WriteLine("<Comment>BlockName is original block name from step file.</Comment>");
                    sw.WriteLine("<Comment>PartName is alias name. Can be changed by user. By default it is initialised with BlockName.</Comment>");

                    int i;
                    foreach (List<string> lList in lQLUFiles)
                    {
                        sw.WriteLine( "<F3DFile>");

                        for (i = 0; i < lList.Count; i++)
                        {
                            if (i == 0)
                            {
                                sw.WriteLine("<F3DFilename>" + StringProcess.StringToXML(lList[0]) + "</F3DFilename>");
                            }
                            else
                            {
                                // A string that already begins with '<' is written as it is, and
                                // any other gets a leading '@'. For example { "a.step", "<Part>",
                                // "note" } gives an F3DFilename line, then <Part>, then @note.
                                if (lList[i].StartsWith("<"))
                                {
                                    sw.WriteLine(lList[i]);
                                }
                                else
                                {
                                    sw.WriteLine("@"+lList[i]);
                                }
                            }
                        }
                        sw.WriteLine("</F3DFile>");
                    }

                    sw.WriteLine("</UnfoldXML>");
                    sw.Close();

                    LogCustomManager.WriteLog("Write QLU file: Close", true);
                }
            }
        }

        /// <summary>
        /// Reads the lines after &lt;Welding&gt; up to &lt;/Welding&gt; or the end of the stream,
        /// filling one pair; a tag that is not given leaves the pair's default. A pair is returned
        /// even for an empty block.
        /// </summary>
        private static WeldingObjectsPair ParseWelding(StreamReader sr)
        {
            WeldingObjectsPair pair = new WeldingObjectsPair();

            string sLine;
            string sTag = null, sValue = null;
            while (!sr.EndOfStream)
            {
                sLine = sr.ReadLine();

                if (sLine.StartsWith("</Welding>"))
                {
                    break;
                }
                else if (sLine.StartsWith("<WeldingLine>"))
                {
                    // The nested block is read by ParseWeldingLine through its own closing tag, so
                    // its coordinate tags are not matched here.
                    ICurve c = ParseWeldingLine(sr);
                    pair.WeldingCurves.Add(c);
                }
                else
                {
                    StringProcess.ParseXML(sLine, out sTag, out sValue);

                    if (sTag == "BlockName1")
                    {
                        pair.BlockName1 = sValue;
                    }
                    else if (sTag == "BlockName2")
                    {
                        pair.BlockName2 = sValue;
                    }
                    else if (sTag == "EntityData1")
                    {
                        pair.EntityData1 = sValue;
                    }
                    else if (sTag == "EntityData2")
                    {
                        pair.EntityData2 = sValue;
                    }
                    else if (sTag == "Face1")
                    {
                        pair.Face1 = StringProcess.GetInteger(sValue);
                    }
                    else if (sTag == "Face2")
                    {
                        pair.Face2 = StringProcess.GetInteger(sValue);
                    }
                    else if (sTag == "WeldingThickness")
                    {
                        pair._dWeldingThickness = StringProcess.GetDouble(sValue);
                    }
                    else if (sTag == "WeldingLength")
                    {
                        pair._dWeldingLength = StringProcess.GetDouble(sValue);
                    }
                    else if (sTag == "WeldingSpacing")
                    {
                        pair._dWeldingSpacing = StringProcess.GetDouble(sValue);
                    }
                }
            }

            return pair;
        }

        /// <summary>
        /// Reads one WeldingLine block through its closing tag and builds a Line from six
        /// coordinates. A missing coordinate stays 0, so an empty block gives a line from the
        /// origin to the origin.
        /// </summary>
        private static Line ParseWeldingLine(StreamReader sr)
        {
            string sLine;
            string sTag = null, sValue = null;
            double dStartPointX = 0;
            double dStartPointY = 0;
            double dStartPointZ = 0;
            double dEndPointX = 0;
            double dEndPointY = 0;
            double dEndPointZ = 0;

            while (!sr.EndOfStream)
            {
                sLine = sr.ReadLine();

                // The closing tag ends the read before ParseXML sees it.
                if (sLine.StartsWith("</WeldingLine>"))
                {
                    break;
                }

                StringProcess.ParseXML(sLine, out sTag, out sValue);

                if (sTag == "StartPoint.X")
                {
                    dStartPointX = StringProcess.GetDouble(sValue);
                }
                else if (sTag == "StartPoint.Y")
                {
                    dStartPointY = StringProcess.GetDouble(sValue);
                }
                else if (sTag == "StartPoint.Z")
                {
                    dStartPointZ = StringProcess.GetDouble(sValue);
                }
                else if (sTag == "EndPoint.X")
                {
                    dEndPointX = StringProcess.GetDouble(sValue);
                }
                else if (sTag == "EndPoint.Y")
                {
                    dEndPointY = StringProcess.GetDouble(sValue);
                }
                else if (sTag == "EndPoint.Z")
                {
                    dEndPointZ = StringProcess.GetDouble(sValue);
                }
            }


            return new Line(new Point3D(dStartPointX, dStartPointY, dStartPointZ), new Point3D(dEndPointX, dEndPointY, dEndPointZ));
        }


        /// <summary>
        /// Writes a header and then one row per part across all groups, with a separator after
        /// every field, so each data row ends with one more separator than the header. Any
        /// exception is logged, and 0 is returned in every case.
        /// </summary>
        public static int ExportToCSV(string filename, List<List<PartDetectionTreeItem>> llpdti)
        {
            LogCustomManager.WriteLog("ExportToCSV - Start", true);

            // A setting of 0 picks ';', and any other value picks a tab.
            char cSeparator = SettingsManager.CSVSeparator == 0 ? ';' : '\t';

            // The old file is deleted first, so the earlier export is gone even when the write
            // then fails.
            FileManagement.Delete(filename);

            try
            {
                using (var file = new StreamWriter(filename, false, Encoding.Default))
                {
                    // Eight column titles; the unit name in the length column comes from the
                    // current viewport units.
                    string sLine = LocalizationResources.PD_PartName + cSeparator
                        + LocalizationResources.PD_ComputeUnfold + cSeparator
                        + LocalizationResources.PD_Model + cSeparator
                        + "mm" + cSeparator
                        + LocalizationResources.PD_Quantity + cSeparator
                        + LocalizationResources.Length + " (" + EnumExtender.GetDisplayName(ViewportManager.Units) + ")" + cSeparator
                        + LocalizationResources.Materials + cSeparator
                        + LocalizationResources.MaterialType;

                    file.WriteLine(sLine);


                    if (llpdti != null)
                    {
                        foreach (List<PartDetectionTreeItem> lpdti in llpdti)
                        {
                            if (lpdti != null)
                            {
                                foreach (PartDetectionTreeItem pdti in lpdti)
                                {
                                    // A part with no selected type gets an empty cell.
                                    string sType = (pdti.SelectedType != null) ? pdti.SelectedType.Type : "";

                                    // Values go in through ToString, so ComputeUnfold shows as
                                    // True or False and numbers follow the current culture's
                                    // format.
                                    sLine = pdti.AliasName + cSeparator
                                        + pdti.ComputeUnfold + cSeparator
                                        + pdti.SelectedModel.Designation + cSeparator
                                        + sType + cSeparator
                                        + pdti.Quantity + cSeparator
                                        + pdti.ProductLength + cSeparator
                                        + pdti.SelectedMaterialType.MaterialName + cSeparator
                                        + pdti.SelectedMaterialType.MaterialTones[pdti.SelectedMaterialToneIndex].MaterialToneName + cSeparator;

                                    file.WriteLine(sLine);
                                }
                            }
                        }
                    }

                    LogCustomManager.WriteLog("ExportToCSV - End", true);

                    file.Close();
                }
            }
            catch (Exception e)
            {
                LogCustomManager.WriteLog("Error writing csv file: " + e.Message, true);
            }

            return 0;
        }
        /// <summary>
        /// Writes the same eight fields as ExportToCSV, one Part element per part inside a Parts
        /// root. Text values are escaped by StringProcess.StringToXML, while numbers and the flag
        /// are written as they are. Errors are logged, and 0 is returned in every case.
        /// </summary>
        public static int ExportToXML(string filename, List<List<PartDetectionTreeItem>> llPdti)
        {
            LogCustomManager.WriteLog("ExportToXML - Start", true);

            FileManagement.Delete(filename);

            try
            {
                using (var file = new StreamWriter(filename, false, Encoding.Default))
                {
                    // The header line declares the same encoding the file is written with, the
                    // system default one.
                    file.WriteLine(@"<?xml version=""1.0"" encoding=""" + Encoding.Default.WebName + @"""?>");
                    file.WriteLine("<Parts>");
                    if (llPdti != null)
                    {
                        foreach (List<PartDetectionTreeItem> lpdti in llPdti)
                        {
                            if (lpdti != null)
                            {
                                foreach (PartDetectionTreeItem pdti in lpdti)
                                {
                                    file.WriteLine("<Part>");
                                        file.WriteLine("\t<PartName>"        + StringProcess.StringToXML(pdti.AliasName) + "</PartName>");
                                        file.WriteLine("\t<ComputeUnfold>"   + pdti.ComputeUnfold + "</ComputeUnfold>");
                                        file.WriteLine("\t<Model>"           + StringProcess.StringToXML(pdti.SelectedModel.Designation) + "</Model>");

                                        string sType = (pdti.SelectedType != null) ? StringProcess.StringToXML(pdti.SelectedType.Type) : "";
                                        file.WriteLine("\t<mm>"              + sType + "</mm>");

                                        file.WriteLine("\t<Quantity>"        + pdti.Quantity + "</Quantity>");
                                        file.WriteLine("\t<Length>"          + pdti.ProductLength + "</Length>");
                                        file.WriteLine("\t<Material>"        + StringProcess.StringToXML(pdti.SelectedMaterialType.MaterialName) + "</Material>");
                                        file.WriteLine("\t<MaterialTone>"    + StringProcess.StringToXML(pdti.SelectedMaterialType.MaterialTones[pdti.SelectedMaterialToneIndex].MaterialToneName) + "</MaterialTone>");
                                    file.WriteLine("</Part>");
                                }
                            }
                        }
                    }

                    file.WriteLine("</Parts>");

                    LogCustomManager.WriteLog("ExportToXML - End", true);

                    file.Close();
                }
            }
            catch (Exception e)
            {
                LogCustomManager.WriteLog("Error writing XML file: " + e.Message, true);
            }

            return 0;
        }
        /// <summary>
        /// Only logs when no part detection exists. Without llPdti, the detection's root list is
        /// exported as the only group.
        /// </summary>
        public static int ExportToQLU(string sQLUFileName, List<List<PartDetectionTreeItem>> llPdti = null)
        {
            LogCustomManager.WriteLog("ExportToQLU - Start", true);

            if (ObjectSelection._PartDetection != null)
            {
                if (llPdti == null)
                {
                    llPdti = new List<List<PartDetectionTreeItem>> { ObjectSelection._PartDetection._lPartDetectionRoot };
                }


                List<string> lsLines;

                {
                    List<List<string>> doc = new List<List<string>>();

                    foreach (List<PartDetectionTreeItem> lPdt in llPdti)
                    {
                        if (lPdt != null)
                        {
                            // Each non-null list opens a group headed by the imported model's file
                            // name, which WriteQLU turns into the F3DFilename line.
                            doc.Add(new List<string> { ViewportManager._viewportImport3D_FileName.FullFileName });

                            foreach (PartDetectionTreeItem pdt in lPdt)
                            {
                                lsLines = PartDetection.AddInfos(pdt, null);
                                if (lsLines != null && lsLines.Count > 0)
                                {
                                    // Lines from every list are appended to doc[0], the first
                                    // group, so any later group keeps only its file name.
                                    doc[0].AddRange(lsLines);
                                }
                            }
                        }
                    }

                    // Welding blocks are added to the first group too; with no non-null list a
                    // group is opened for them first.
                    foreach (WeldingObjectsPair pair in UnfoldFileFormat.AI.AIManager.Welding)
                    {
                        // Export turns each pair into a Welding block, which ReadQLU passes back
                        // to ParseWelding.
                        lsLines = Export(pair);
                        if (lsLines != null && lsLines.Count > 0)
                        {
                            if (doc.Count == 0)
                            {
                                doc.Add(new List<string> { ViewportManager._viewportImport3D_FileName.FullFileName });
                            }
                            doc[0].AddRange(lsLines);
                        }
                    }

                    // With no groups at all, WriteQLU still writes the UnfoldXML frame with no
                    // F3DFile blocks.
                    WriteQLU(sQLUFileName, doc);
                }
            }

            LogCustomManager.WriteLog("ExportToQLU - End", true);

            return 0;
        }

        /// <summary>
        /// Builds one summary Welding block per welding type from AIManager.GetWeldingTypes,
        /// passing 1 to DoubleToXML where Export passes 2. The list is empty when no welding pair
        /// exists.
        /// </summary>
        public static List<string> AddWeldingInfos()
        {
            List<string> list = new List<string>();

            if (UnfoldFileFormat.AI.AIManager.Welding.Count > 0)
            {
                List<WeldingType> listweldertype = UnfoldFileFormat.AI.AIManager.GetWeldingTypes();

                foreach (WeldingType wType in listweldertype)
                {
                    list.Add("<Welding>");
                    list.Add("<WeldingThickness> " + StringProcess.DoubleToXML(wType._dWeldingThickness, 1) + "</WeldingThickness>");
                    list.Add("<NumberOfWeldings>" + wType._iNbStartWelding + "</NumberOfWeldings>");
                    list.Add("<WeldingLength>" + StringProcess.DoubleToXML(wType._dLength, 1) + "</WeldingLength>");
                    list.Add("</Welding>");
                }
            }

            return list;
        }

        /// <summary>
        /// Produces the tags ParseWelding reads: both block names always, entity data only when not
        /// empty, both faces, the three welding values and a WeldingLine block per curve. A null
        /// pair gives an empty list.
        /// </summary>
        public static List<string> Export(WeldingObjectsPair welding)
        {
            List<string> list = new List<string>();
            if (welding != null)
            {
                list.Add("<Welding>");
                {
                    list.Add("<BlockName1>" + StringProcess.StringToXML(welding.BlockName1) + "</BlockName1>");
                    if (!string.IsNullOrEmpty(welding.EntityData1))
                    {
                        list.Add("<EntityData1>" + StringProcess.StringToXML(welding.EntityData1) + "</EntityData1>");
                    }

                    list.Add("<BlockName2>" + StringProcess.StringToXML(welding.BlockName2) + "</BlockName2>");
                    if (!string.IsNullOrEmpty(welding.EntityData2))
                    {
                        list.Add("<EntityData2>" + StringProcess.StringToXML(welding.EntityData2) + "</EntityData2>");
                    }

                    list.Add("<Face1>" + welding.Face1 + "</Face1>");
                    list.Add("<Face2>" + welding.Face2 + "</Face2>");

                    list.Add("<WeldingThickness>" + StringProcess.DoubleToXML(welding._dWeldingThickness, 2) + "</WeldingThickness>");
                    list.Add("<WeldingLength>" + StringProcess.DoubleToXML(welding._dWeldingLength, 2) + "</WeldingLength>");
                    list.Add("<WeldingSpacing>" + StringProcess.DoubleToXML(welding._dWeldingSpacing, 2) + "</WeldingSpacing>");

                    foreach (ICurve curve in welding.WeldingCurves)
                    {
                        list.AddRange(ConvertToXML(curve));
                    }
                }
                list.Add("</Welding>");
            }

            return list;
        }

        public static List<string> ConvertToXML(ICurve curve)
        {
            List<string> list = new List<string>();

            // The runtime type name must be exactly Line; a null curve or any other curve type
            // adds nothing, so only Line curves are saved and read back by ParseWeldingLine.
            if (curve != null && curve.GetType().Name == "Line")
            {
                list.Add("<WeldingLine>");
                list.Add("<StartPoint.X>" + StringProcess.DoubleToXML(curve.StartPoint.X, 8) + "</StartPoint.X>");
                list.Add("<StartPoint.Y>" + StringProcess.DoubleToXML(curve.StartPoint.Y, 8) + "</StartPoint.Y>");
                list.Add("<StartPoint.Z>" + StringProcess.DoubleToXML(curve.StartPoint.Z, 8) + "</StartPoint.Z>");
                list.Add("<EndPoint.X>" + StringProcess.DoubleToXML(curve.EndPoint.X, 8) + "</EndPoint.X>");
                list.Add("<EndPoint.Y>" + StringProcess.DoubleToXML(curve.EndPoint.Y, 8) + "</EndPoint.Y>");
                list.Add("<EndPoint.Z>" + StringProcess.DoubleToXML(curve.EndPoint.Z, 8) + "</EndPoint.Z>");
                list.Add("</WeldingLine>");
            }

            return list;
        }
    }

    /// <summary>
    /// Keeps one auto-save file under the user's application-data folder, whose presence is what
    /// IsAutoSaveAvailable reports.
    /// </summary>
    public static class AutoLUFSaveManager
    {
        /// <summary>
        /// Static initialisers, so the folder and file path are worked out once, when the class is
        /// first used.
        /// </summary>
        private static string _Directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Bralerix\LogitraceUnfold");
        private static string _FilePath = _Directory + @"\Autosave.LUF";

        public static string FilePath
        {
            get { return _FilePath; }
        }

        public static bool IsAutoSaveAvailable
        {
            get { return File.Exists(_FilePath); }
        }

        /// <summary>
        /// Times the span since the first checked save, and ResetAutoSave stops and clears it.
        /// </summary>
        private static System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// With the check off, it saves at once. With the check on, the first call starts the
        /// stopwatch and saves, and checked calls within 60 000 ms after that return without
        /// saving.
        /// </summary>
        public static void AutoSave(bool CheckElapsedTimeSinceLastOperation)
        {
            if (CheckElapsedTimeSinceLastOperation)
            {
                if (_sw.IsRunning)
                {
                    if (_sw.ElapsedMilliseconds < 1 *60 * 1000)
                    {
                        return;
                    }
                }
                else
                {
                    _sw.Restart();
                }
            }

            if (FileManagement.CheckDirectory(_Directory, true))
            {
                // Saving is skipped when the folder can neither be found nor created. A design
                // that cannot be serialized is not auto-saved, and the action goes on.
                try { ProcSurfaceObjectList.SerializeToXMLFile(_FilePath, null); } catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Deletes the auto-save file and stops and clears the stopwatch, so the next checked
        /// AutoSave starts a new one-minute window.
        /// </summary>
        public static void ResetAutoSave()
        {
            if (IsAutoSaveAvailable)
            {
                FileManagement.Delete(_FilePath);
            }

            if (_sw.IsRunning)
            {
                _sw.Stop();
                _sw.Reset();
            }
        }
    }


    /// <summary>
    /// Delays a QLU export of the current part detection until two seconds after the last call to
    /// AutoSave, writing to the path set by Init.
    /// </summary>
    public static class AutoQLUSaveManger
    {
        /// <summary>
        /// The imported model's file name with its extension changed to .qlu; null until Init and
        /// after Reset.
        /// </summary>
        private static string _sFilePath;
        private static System.Diagnostics.Stopwatch _sw;
        /// <summary>
        /// The pending one-shot timer, or null when no export is waiting.
        /// </summary>
        private static System.Threading.Timer _timer;
        /// <summary>
        /// True from Init until Reset, as reported by IsReady.
        /// </summary>
        private static bool _bIsReady;
        private static int _iNbChanges;

        public static bool IsReady
        {
            get { return _bIsReady; }
        }

        /// <summary>
        /// Flushes a pending save: when a timer is waiting, it is disposed and the export runs at
        /// once on the calling thread. With nothing pending, it does nothing.
        /// </summary>
        public static void NeedToSave()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
                if (ObjectSelection._PartDetection != null)
                {
                    ExportManager.ExportToQLU(_sFilePath);
                }                
            }
        }

        #region public methods
        /// <summary>
        /// Takes the path from the current import file name, so a later import needs another Init
        /// for the path to follow it.
        /// </summary>
        public static void Init()
        {
            _sw = new System.Diagnostics.Stopwatch();
            _sFilePath = UnfoldSettings.StringProcess.ChangeFileNameExtension(ViewportManager._viewportImport3D_FileName.FullFileName, ".qlu");
            _bIsReady = true;
            _iNbChanges = 0;
        }

        public static void Reset()
        {
            _sFilePath = null;
            if (_sw != null)
            {
                _sw.Reset();
            }
            _bIsReady = false;
            _iNbChanges = 0;
        }

        /// <summary>
        /// Each call disposes any waiting timer and starts a new one due in 2000 ms with a period
        /// of -1, which System.Threading.Timer treats as firing once. Calls 500 ms apart keep
        /// pushing the export back, and it runs once, two seconds after the last call.
        /// </summary>
        public static void AutoSave()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            System.Threading.Timer timer = null;
            // The callback captures this local, so it disposes exactly this timer even after
            // _timer has been replaced by a newer one.
            timer = new System.Threading.Timer((o) =>
            {
                if (ObjectSelection._PartDetection != null)
                {
                    ExportManager.ExportToQLU(_sFilePath);
                }
                // The callback runs on a thread-pool thread, so it disposes only its own timer
                // and clears the shared field only while it still holds that timer.
                System.Threading.Interlocked.CompareExchange(ref _timer, null, timer);
                timer.Dispose();
            }
            , null, 2000, -1);
            _timer = timer;
        }
        #endregion
    }

}
