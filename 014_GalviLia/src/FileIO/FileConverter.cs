/*
 * Converts input files to DXF and renders files to images through an external program.
 * ConvertToDXF copies DXF input unchanged. For other input it picks a reader with GetReader, runs
 * it synchronously through DoWork and writes its entities, layers and blocks with WriteAutodesk.
 * ConvertESBmp drops a copy of the file into an input folder, starts the converter process if none
 * is running, and polls until the copy disappears. The static Default instance holds the
 * executable and folder paths these methods share.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using log4net;
using GalviLia.FileIO.Readers;
using GalviLia.FileIO.Writers;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace GalviLia.FileIO
{
    public class FileConverter
    {
        #region Singleton

        /// <summary>
        /// Created when the type is first used. The path fields below are computed at that moment
        /// from the executing assembly's folder and the settings' temp user path.
        /// </summary>
        public static FileConverter Default = new FileConverter();
        #endregion

        private string _ConverterPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"PFESBmp.exe");
        private string _InputFolder = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFTempUserPath, "OVIn");
        private string _OutputFolder = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFTempUserPath, "OVOut");

        public bool ConvertToDXF(string inputFilePath, string outputDXFFilePath)
        {
            bool converted = false;

            if (!File.Exists(inputFilePath)) return converted;

            // Deleting first also keeps the File.Copy below from throwing, since that overload
            // does not overwrite. The old output is gone even when no reader is found later.
            if (File.Exists(outputDXFFilePath))
            {
                File.Delete(outputDXFFilePath);
            }

            // The extension test is case-insensitive, so "Plan.DXF" is copied byte for byte and no
            // reader runs.
            if (Path.GetExtension(inputFilePath).ToLower() == ".dxf")
            {
                File.Copy(inputFilePath, outputDXFFilePath);
                return true;
            }

            // Readers for non-3D files come from FileIOManager and can be of any kind. When a
            // reader is neither of the two checked types, WConfig stays null and nothing is
            // written.
            ReadFileAsync reader = GetReader(inputFilePath);
            if (reader != null)
            {
                reader.DoWork();
                WriteAutodeskParams WConfig = null;
                // PFReaderAsync is tested first, so a reader matching both types takes this branch
                // and also passes text styles and line types. Both branches write in meters.
                if (reader is PFReaderAsync)
                {
                    PFReaderAsync readc = reader as PFReaderAsync;

                    WConfig = new WriteAutodeskParams(
                    reader.Entities, readc.Layers, readc.Blocks, null, readc.TextStyles, readc.LineTypes,
                    devDept.Geometry.linearUnitsType.Meters,
                    false,
                    null,
                    false,  // writeRenamedBlocks - defaulted to false. In some cases it causes the CAD SW to crash.
                    1);
                }
                else if (reader is ReadFileAsyncWithBlocksAndLayers)
                {
                    var myReader = reader as ReadFileAsyncWithBlocksAndLayers;
                    WConfig = new WriteAutodeskParams(
                    myReader.Entities, myReader.Layers, myReader.Blocks, null, null, null, linearUnitsType.Meters, false, null, false, 1);
                }

                if (WConfig != null)
                {
                    WriteAutodesk WR = new WriteAutodesk(WConfig, outputDXFFilePath);
                    WR.DoWork();
                    converted = true;
                }
            }
            // After the reader path this returns true once the writer has run, otherwise false.
            return converted;
        }

        /// <summary>
        /// 3D extensions get a reader chosen from the lower-cased extension. For example,
        /// "Part.STP" checks Is3D("STP") and then matches ".stp" to ReadSTEP. A 3D extension not
        /// listed returns null, and any other extension goes to FileIOManager.GetReader.
        /// </summary>
        public ReadFileAsync GetReader(String fileName)
        {
            // A file with no extension gives an empty string here, because GetExtension then
            // returns an empty string.
            if (FileIOManager.Default.extensionManager.Is3D(Path.GetExtension(fileName).TrimStart('.')))
            {
                switch (Path.GetExtension(fileName).ToLower())
                {
                    case ".step":
                    case ".stp":
                        return new ReadSTEP(fileName);
                    case ".iges":
                    case ".igs":
                        return new ReadIGES(fileName, false);
                    case ".obj":
                        return new ReadOBJ(fileName);
                    case ".stl":
                        return new ReadSTL(fileName);
                    case ".3d":
                        return new GalviLia.FileIO.Readers.Read3dLtr(fileName);
                    default:
                        return null;
                }
            }
            else
            {
                return FileIOManager.Default.GetReader(fileName);
            }
        }

        private void CheckStartConverter()
        {
            // Starts the converter only when no process with that name exists, so repeated
            // conversions reuse one running instance.
            if (Process.GetProcessesByName("PFESBmp").Length == 0)
            {
                StartConverter();
            }
        }

        /// <summary>
        /// Kills every process named PFESBmp, including ones this class did not start.
        /// </summary>
        public void CheckStopConverter()
        {
            Process[] antivirusProcs = Process.GetProcessesByName("PFESBmp");
            foreach (Process antiVir in antivirusProcs)
            {
                antiVir.Kill();
            }
        }

        private void StartConverter()
        {
            // Without the executable nothing starts. ConvertESBmp then waits out its timeout and
            // returns null unless the output image already exists.
            if (!File.Exists(_ConverterPath))
            {
                return;
            }
            var converterStartInfo = new ProcessStartInfo(_ConverterPath, string.Format("\"{0}\" \"{1}\"", _InputFolder, _OutputFolder));
            converterStartInfo.CreateNoWindow = true;
            converterStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            converterStartInfo.UseShellExecute = false;
            converterStartInfo.RedirectStandardOutput = true;

            var process = Process.Start(converterStartInfo);
            GalviLia.Tools.ChildProcessTracker.AddProcess(process);
        }
        /// <summary>
        /// Convert ESB 3D to BMP
        /// </summary>
        /// <param name="InputFilePath"></param>
        /// <returns></returns>
        public string ConvertESBmp(string InputFilePath)
        {
            string ResultFilePath = null;
            
            if (!Directory.Exists(_InputFolder))
            {
                Directory.CreateDirectory(_InputFolder);
            }

            if (!Directory.Exists(_OutputFolder))
            {
                Directory.CreateDirectory(_OutputFolder);
            }

            // A fresh GUID name per call keeps calls from colliding on file names. A copy saved as
            // <guid>.x is awaited as <guid>.png in the output folder.
            string inputFileGUID = Guid.NewGuid().ToString();
            string esbInFileName = Path.Combine(_InputFolder, inputFileGUID + Path.GetExtension(InputFilePath));
            string bmpOutFileName = Path.Combine(_OutputFolder, Path.GetFileNameWithoutExtension(esbInFileName) + ".png");

            if (File.Exists(esbInFileName))
            {
                File.Delete(esbInFileName);
            }

            File.Copy(InputFilePath, esbInFileName);

            CheckStartConverter();

            //Timeout - 10 sec
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The conversion is taken as done once the copied input is gone. Elapsed time includes
            // the 200 ms sleeps, so about 50 polls fit in 10 s. After a timeout, the result
            // depends only on whether the PNG exists.
            while (File.Exists(esbInFileName))
            {
                sw.Stop();
                if (sw.ElapsedMilliseconds > 10000)
                {
                    break; //timeout !!!
                }
                else sw.Start();

                System.Threading.Thread.Sleep(200);
            }
            if (File.Exists(bmpOutFileName))
            {
                ResultFilePath = bmpOutFileName;
            }
            return ResultFilePath;
        }
    }
}
