/*
 * Previews a CAD, mesh or drawing file inside a WinForms control that hosts a CustomModel 3D
 * viewport. The constructor builds the viewport and subscribes to its WorkCompleted, WorkCancelled
 * and WorkFailed events. ReadFile picks a reader work unit by file extension and either runs it
 * inline and calls Event_WorkCompleted itself, or passes it to StartWork so the viewport raises
 * WorkCompleted later. Event_WorkCompleted puts the result in the scene, sets the view and writes
 * a size text such as "120 x 81 x 15" into the viewport, sometimes by starting a ComputeInfos unit
 * that returns through the same handler. The _bIsLoaded flag links these paths: Unload clears it,
 * and later completions are then dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TorroRix
{
	/// <summary>
	/// Subclasses supply the two Load overloads, while reading, display and cleanup live here.
	/// </summary>
	public abstract class PreviewHandlerControl : UserControl
	{
		/// <summary>
		/// Created by InitializeViewport in the constructor; every read, scene change and text
		/// display in this class goes through this instance.
		/// </summary>
		public CustomModel _vObjectSelectionViewport;
		/// <summary>
		/// Full path of the file being previewed, set by ReadFile before the extension checks,
		/// which all test this string.
		/// </summary>
		public	string _sImportedFileName;
		public bool _bViewportIsReady;
		/// <summary>
		/// Set to true when ReadFile starts a load and to false by Unload; Event_WorkCompleted
		/// returns early or skips display while it is false.
		/// </summary>
		public bool _bIsLoaded = false;

		/// <summary>
		/// Static, so one log path serves every instance; null or empty turns logging off, and
		/// ReadFile reloads it from settings on each call.
		/// </summary>
		public static string _sLogFileName;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The order matters: InitializeComponent creates the components container,
		/// InitializeViewport then creates the model, and Display.Init is handed that model, so it
		/// must run after the field is set.
		/// </summary>
		protected PreviewHandlerControl()
		{

			InitializeComponent();

			if (_vObjectSelectionViewport == null)
			{
				InitializeViewport();
			}
			
			// _sLogFileName is only read from settings in ReadFile, so on a first instance this
			// message may go nowhere.
			WriteLog("PreviewHandlerControl - InitializeComponent");

			UnfoldFileFormat.Display.Init(_vObjectSelectionViewport);
		}

		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			// components only holds the container made in InitializeComponent; the viewport is a
			// child in Controls, and base.Dispose disposes child controls.
			WriteLog("Dispose(): start");

			if (disposing && components != null)
			{
				components.Dispose();
			}

			WriteLog("Dispose(): end");

			base.Dispose(disposing);
		}

		/// <summary>
		/// Called by Explorer host when previewer is shown
		/// </summary>
		/// <param name="file">Currently selected file</param>
		public abstract void Load(FileInfo file);
		/// <summary>
		/// Stream overload of Load for hosts that pass file contents rather than a path.
		/// </summary>
		public abstract void Load(Stream stream);

		/// <summary>
		/// Called by explorer host when previewer is closed; clean up any resources being used here
		/// </summary>
		public virtual void Unload()
		{
			// _bIsLoaded is cleared before cancelling, so a completion that still arrives returns
			// at the top of Event_WorkCompleted instead of drawing into an unloaded preview.
			if (_vObjectSelectionViewport != null)
			{
				_bIsLoaded = false;
				if (_vObjectSelectionViewport.IsBusy)
					_vObjectSelectionViewport.CancelWork();
			}
		}



		/// <summary>
		/// Builds the temp folder path plus a GUID in "N" format, which is 32 hex digits with no
		/// hyphens, then the extension as given; no dot is inserted, so ".stl" gives a name like
		/// &lt;temp&gt;\&lt;32 hex&gt;.stl.
		/// </summary>
		protected static string CreateTempPath(string extension)
		{
			return Path.GetTempPath() + Guid.NewGuid().ToString("N") + extension;
		}

		/// <summary>
		/// Opens the file in append mode for each message, so each call adds one line; any
		/// exception, such as a locked file, is swallowed so logging never stops a preview.
		/// </summary>
		public static void WriteLog(string sMessage)
		{
			if (!string.IsNullOrEmpty(_sLogFileName))
				try
				{
					using (StreamWriter streamWriter = new StreamWriter(_sLogFileName, true))
					{
						streamWriter.WriteLine(sMessage);
						streamWriter.Close();
					}
				}
				catch (Exception)
				{
				}
		}

		public void ReadFile(FileInfo fi)
		{
			// Receiving File
			_sLogFileName = UnfoldSettings.SettingsManager.AskForLogPreviewHandler;
			// The null-conditional lets the call be logged before the null check below, which then
			// returns without touching the viewport.
			WriteLog("ReadFile(): " + fi?.FullName);

			if (fi == null)
			{
				return;
			}

			// If a previous read is still running it is cancelled without waiting, and this call
			// returns without reading the new file.
			if (_vObjectSelectionViewport.IsBusy)
			{   
				WriteLog("Viewport is busy");
				_vObjectSelectionViewport.CancelWork();   // will not wait
				return;
			}

			// Set before loading so that Event_WorkCompleted, whether called inline below or
			// raised later, accepts the results.
			_bIsLoaded = true;

			// Clear empties the previous model, and a layer named main_layer is added after each
			// Clear.
			_vObjectSelectionViewport.Clear();
			_vObjectSelectionViewport.Layers.Add("main_layer");
			_sImportedFileName = fi.FullName;
			// The cursor goes back to Default only at the end of Event_WorkCompleted.
			this.Cursor = Cursors.WaitCursor;

			// Extensions are compared after ToLower, so ".STEP" and ".step" match the same branch;
			// an extension with no branch leaves the viewport empty.
			try
			{

				// IGES
				if (_sImportedFileName.ToLower().EndsWith(".igs")
						|| _sImportedFileName.ToLower().EndsWith(".iges"))
				{
					WriteLog("Read IGES file: ");
					// SetDisplayFileType gets false for IGES, STEP, STL, LUF and 3D162, and true
					// for DXF/DWG/BAK, GEO, NC/NC1 and metafiles.
					_vObjectSelectionViewport.SetDisplayFileType(false);

					devDept.Eyeshot.Translators.ReadIGES wu = new devDept.Eyeshot.Translators.ReadIGES(_sImportedFileName, false);

					if (fi != null)
					{
						// 1048576 bytes is 1 MB: a 500 KB IGES file runs DoWork on this thread and
						// the handler is called directly with a null sender, while a 2 MB file
						// goes to StartWork and the viewport raises WorkCompleted later.
						if (fi.Length < 1048576) // 1 MB
						{
							// reading sync mode
							wu.DoWork();
							Event_WorkCompleted(null, new devDept.Eyeshot.WorkCompletedEventArgs(wu));
						}
						else
							// reading async mode
							_vObjectSelectionViewport.StartWork(wu);
					}
				}
				// STEP
				else if (_sImportedFileName.ToLower().EndsWith(".stp")
				|| _sImportedFileName.ToLower().EndsWith(".step"))
				{
					WriteLog("Read STEP file: ");
					_vObjectSelectionViewport.SetDisplayFileType(false);

					// STEP reading is done with Simplify on; the same 1 MB rule as IGES then picks
					// inline or background reading.
					devDept.Eyeshot.Translators.ReadSTEP stp = new devDept.Eyeshot.Translators.ReadSTEP(_sImportedFileName)
					{
						Simplify = true
					};
					if (fi != null)
					{
						if (fi.Length < 1048576) // 1 MB
						{
							WriteLog("READ SYNC MODE");
							// reading sync mode
							stp.DoWork();
							Event_WorkCompleted(null, new devDept.Eyeshot.WorkCompletedEventArgs(stp));
						}
						else // reading async mode
						{
							WriteLog("READ ASYNC MODE");
							_vObjectSelectionViewport.StartWork(stp);
						}
					}
				}
				// STL
				else if (_sImportedFileName.ToLower().EndsWith(".stl"))
				{
					WriteLog("Read STL file: ");
					_vObjectSelectionViewport.SetDisplayFileType(false);

					// traduttore STL
					devDept.Eyeshot.Translators.ReadSTL stl = new devDept.Eyeshot.Translators.ReadSTL(_sImportedFileName, true);
					// STL files are always read in the background, whatever their size.
					_vObjectSelectionViewport.StartWork(stl);
				}
				// DXF
				else if (_sImportedFileName.ToLower().EndsWith(".dxf")
					|| _sImportedFileName.ToLower().EndsWith(".dwg")
					|| _sImportedFileName.ToLower().EndsWith(".bak"))
				{
					WriteLog("Read DXF file: ");
					_vObjectSelectionViewport.SetDisplayFileType(true);

					if (fi != null)
					{
						// A .bak file is read only if it is under 50,000,000 bytes and passes the
						// header check; the size test comes first, so files at or over the limit
						// are never opened by IsValidDXFFile.
						if (_sImportedFileName.ToLower().EndsWith(".bak")
							&& (fi.Length >= 50000000 || !IsValidDXFFile(_sImportedFileName)))
						{
							_vObjectSelectionViewport.DisplayText("Invalid DXF file");
							_vObjectSelectionViewport.Invalidate();
						}
						else
						{
							devDept.Eyeshot.Translators.ReadAutodesk wu = new devDept.Eyeshot.Translators.ReadAutodesk(_sImportedFileName, null, false, true);
							wu.Simplify = false;

							// DXF and DWG use a smaller 204800-byte (200 KB) threshold: a 150 KB
							// drawing is read inline, a 300 KB one in the background.
							if (fi.Length < 204800) // 200 KB
							{
								WriteLog("READ SYNC MODE");
								// reading sync mode
								wu.DoWork();
								Event_WorkCompleted(null, new devDept.Eyeshot.WorkCompletedEventArgs(wu));
							}
							else
							{
								WriteLog("READ ASYNC MODE");
								// reading async mode
								_vObjectSelectionViewport.StartWork(wu);
							}
						}
					}
				}

				// GEO
				else if (_sImportedFileName.ToLower().EndsWith(".geo"))
				{
					_vObjectSelectionViewport.SetDisplayFileType(true);

					// GEO, DSTV, metafile, LUF and 3D162 readers always run in the background.
					UnfoldFileFormat.Readers.ReadGeo wu = new UnfoldFileFormat.Readers.ReadGeo(_sImportedFileName);
					_vObjectSelectionViewport.StartWork(wu);
				}
				// DSTV, NC, NC1
				else if (_sImportedFileName.ToLower().EndsWith(".nc")
						|| _sImportedFileName.ToLower().EndsWith(".nc1"))
				{
					_vObjectSelectionViewport.SetDisplayFileType(true);

					UnfoldFileFormat.Readers.ReadDSTV wu = new UnfoldFileFormat.Readers.ReadDSTV(_sImportedFileName);
					_vObjectSelectionViewport.StartWork(wu);
				}
				// Windows Metafile Formats
				else if (_sImportedFileName.ToLower().EndsWith(".emf") || _sImportedFileName.ToLower().EndsWith(".wmf"))
				{
					_vObjectSelectionViewport.SetDisplayFileType(true);

					UnfoldFileFormat.Readers.ReadMetafile wu = new UnfoldFileFormat.Readers.ReadMetafile(_sImportedFileName);
					_vObjectSelectionViewport.StartWork(wu);
				}

				// Proc
				else if (_sImportedFileName.ToLower().EndsWith(".luf"))
				{
					_vObjectSelectionViewport.SetDisplayFileType(false);

					ReadLuf wu = new ReadLuf(_sImportedFileName);
					_vObjectSelectionViewport.StartWork(wu);
				}

				else if (_sImportedFileName.ToLower().EndsWith(".3d162"))
				{
					_vObjectSelectionViewport.SetDisplayFileType(false);

					UnfoldFileFormat.Generative wu = new UnfoldFileFormat.Generative(_sImportedFileName);
					_vObjectSelectionViewport.StartWork(wu);
				}
			}
			catch (FileNotFoundException exc)
			{
				WriteLog(exc.FileName);
				WriteLog(exc.Message);
			}
			catch (IOException ioExc)
			{
				WriteLog(ioExc.Message);
			}

			WriteLog("ReadFile(): end");
		}

		/// <summary>
		/// Reads at most the first six lines and needs lines beginning with "SECTION", "HEADER" and
		/// "$ACADVER" among them, for example "0", "SECTION", "2", "HEADER", "9", "$ACADVER".
		/// StartsWith is case-sensitive and nothing is trimmed, so a leading space fails the match.
		/// An IOException gives false; other exceptions leave the method.
		/// </summary>
		private bool IsValidDXFFile(string sFileName)
		{
			bool bValid = false;
			try
			{
				string sLine;
				int nLine = 0;
				bool bSectionFound = false;
				bool bHeaderFound = false;
				bool bVersionFound = false;

				using (StreamReader reader = new StreamReader(sFileName))
				{
					while (!reader.EndOfStream)
					{
						sLine = reader.ReadLine();
						nLine++;

						// Reading the seventh line triggers the break, so only lines one to six
						// are tested.
						if (nLine > 6)
							break;

						if (sLine.StartsWith("SECTION"))
							bSectionFound = true;
						else if (sLine.StartsWith("HEADER"))
							bHeaderFound = true;
						else if (sLine.StartsWith("$ACADVER"))
							bVersionFound = true;
					}

					if (bSectionFound && bHeaderFound && bVersionFound)
						bValid = true;

					reader.Close();
				}
			}
			catch (IOException)
			{
			}

			return bValid;
		}

		/// <summary>
		/// Handles both inline completions (sender null) and viewport events. It picks a branch by
		/// the work unit's type name, puts that unit's result into the scene, then runs the common
		/// tail that builds the size text, zooms and redraws.
		/// </summary>
		private void Event_WorkCompleted(object sender, devDept.Eyeshot.WorkCompletedEventArgs e)
		{
			if (!_bIsLoaded)
				return;

			// bComputeInfos is set only by the metafile branch, which then uses a custom bounding
			// box; bCalc becomes false only for a Regeneration unit, which skips the size text.
			bool bComputeInfos = false;
			bool bCalc = true;
			string sOutInfos = "";
			WriteLog("Event_WorkCompleted(): start");

			// The match uses the simple type Name, so namespaces are ignored, and a subclass with
			// a different name matches no branch.
			if (e.WorkUnit.GetType().Name == "ReadSTEP")
			{
				WriteLog("e.WorkUnit as ReadSTEP");
				var wu = e.WorkUnit as devDept.Eyeshot.Translators.ReadSTEP;
				if (wu.Entities != null)
				{
					WriteLog("wu.Entities: " + wu.Entities.Count());
					WriteLog("wu.Blocks: " + wu.Blocks.Count());

					try
					{
						_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Trimetric);

						// For STEP the scene regeneration runs asynchronously, so a Regeneration
						// unit can complete later and come back through this handler.
						devDept.Eyeshot.RegenOptions regenOptions = new devDept.Eyeshot.RegenOptions
						{
							Async = true
						};
						wu.AddToScene(_vObjectSelectionViewport, regenOptions);
						WriteLog("AddToScene: end");
					}
					catch (System.OutOfMemoryException except)
					{
						WriteLog(except.Message);
					}
					catch (System.NullReferenceException exc)
					{
						WriteLog(exc.Message);
					}
					catch (System.Exception exc)
					{
						WriteLog("Exception found: " + exc.ToString());
					}
				}
			}
			// STL workunit
			else if (e.WorkUnit.GetType().Name == "ReadSTL")
			{
				var wu = e.WorkUnit as devDept.Eyeshot.Translators.ReadSTL;
				if (wu.Entities != null)
				{
				    // STL entities that arrive black are switched to per-entity LightCyan; any
				    // other color is kept.
				    foreach (var ent in wu.Entities)
					    if (ent.Color == System.Drawing.Color.Black)
						    {
							    ent.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
							    ent.Color = System.Drawing.Color.LightCyan;
						    }
					_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Trimetric);
					wu.AddToScene(_vObjectSelectionViewport);
				}
			}
			// IGES workunit
			else if (e.WorkUnit.GetType().Name == "ReadIGES")
			{
				var wu = e.WorkUnit as devDept.Eyeshot.Translators.ReadIGES;
				if (wu.Entities != null)
				{
					_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Trimetric);
					wu.AddToScene(_vObjectSelectionViewport);
				}
			}
			// DXF, DWG workunit
			else if (e.WorkUnit.GetType().Name == "ReadAutodesk")
			{
				var wu = e.WorkUnit as devDept.Eyeshot.Translators.ReadAutodesk;
						// CheckDimensions runs before AddToScene so the resized and recentred
						// dimensions are what get added.
						if (wu.Entities != null)
						{
					// set dimensions properties
					CheckDimensions(ref wu);

					// top view!
					_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Top);
							try
							{
						wu.AddToScene(_vObjectSelectionViewport);
						_vObjectSelectionViewport.CheckColors();
					}
					catch (ArgumentException exc)
					{
						// An ArgumentException is shown as text in the viewport rather than only
						// logged.
						_vObjectSelectionViewport.DisplayText(exc.Message);
					}
					catch (System.OutOfMemoryException exc)
					{
						WriteLog(exc.Message);
					}
					catch (System.Exception exc)
							{
						WriteLog("Exception found: " + exc.ToString());
					}
						}
					}
			// GEO workunit
			else if (e.WorkUnit.GetType().Name == "ReadGeo")
					{
				var wu = e.WorkUnit as UnfoldFileFormat.Readers.ReadGeo;
						if (wu.Entities != null)
						{
					// top view!
					_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Top);
							try
							{
						wu.AddToScene(_vObjectSelectionViewport);
							}
					catch (ArgumentException exc)
					{
						_vObjectSelectionViewport.DisplayText(exc.Message);
					}
					}
				}
			// DSTV workunit
			else if (e.WorkUnit.GetType().Name == "ReadDSTV")
			{
				var wu = e.WorkUnit as UnfoldFileFormat.Readers.ReadDSTV;
					if (wu.Entities != null)
				{
					// top view!
					_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Top);
					try
					{
						wu.AddToScene(_vObjectSelectionViewport);
							}
					catch (ArgumentException exc)
						{
						_vObjectSelectionViewport.DisplayText(exc.Message);
						}
				}
			}
			// METAFILE workunit
			else if (e.WorkUnit.GetType().Name == "ReadMetafile")
			{
				// Set before the null check, so the bounding-box path in the tail applies to any
				// metafile result.
				bComputeInfos = true;
				var wu = e.WorkUnit as UnfoldFileFormat.Readers.ReadMetafile;
				if (wu.Entities != null)
				{
					// top view!
					_vObjectSelectionViewport.SetView(devDept.Eyeshot.viewType.Top);
						try
						{
						wu.AddToScene(_vObjectSelectionViewport);
						}
					catch (ArgumentException exc)
					{
						_vObjectSelectionViewport.DisplayText(exc.Message);
					}
					}
				}
			// PROC: 3D162 workunit
			else if (e.WorkUnit.GetType().Name == "Generative")
			{
				var wu = e.WorkUnit as UnfoldFileFormat.Generative;

				// add 3d162 to scene
				if (wu.Entities != null)
				{
					// 3D162 results are added to Entities directly instead of through AddToScene;
					// when blocks exist, the first becomes the root block before the collection
					// replaces the viewport's blocks.
					_vObjectSelectionViewport.Entities.AddRange(wu.Entities);
					if (wu.Blocks.Count > 0)
					{
						wu.Blocks.SetRootBlock(wu.Blocks[0].Name);
						_vObjectSelectionViewport.Blocks = wu.Blocks;
					}
					_vObjectSelectionViewport.CurrentBlock.Units = UnfoldFileFormat.ViewportManager.Units;
				}
				else if (wu.Log != null)
				{
					MessageBox.Show(wu.Log, "Warning", MessageBoxButtons.OK);
				}

				// Landmark entities go on their own gen_landmark layer, which is created only if
				// missing because ReadFile's Clear may have removed it.
				if (wu.LandMarkEntities.Count > 0)
				{
					// add layer: gen_landmark
					if (!_vObjectSelectionViewport.Layers.Contains("gen_landmark"))
						_vObjectSelectionViewport.Layers.Add("gen_landmark");

					_vObjectSelectionViewport.Entities.AddRange(wu.LandMarkEntities, "gen_landmark");
				}
			}
			// info workunit
			else if (e.WorkUnit.GetType().Name == "ComputeInfos")
			{
				// This unit comes from the StartWork in the 2D branch below. Sizes are rounded to
				// whole units and any comma becomes a dot so the text does not depend on the
				// culture: 1234.6 by 80.2 gives "1235 x 80".
				var wu = e.WorkUnit as ComputeInfos;
				if (wu != null)
				{
					double dValue = Math.Round(wu._dBoxSizeX, 0);
					sOutInfos = dValue.ToString().Replace(",", ".");
					sOutInfos = sOutInfos + " x " + Math.Round(wu._dBoxSizeY, 0).ToString().Replace(",", ".");
				}
			}
			else if (e.WorkUnit.GetType().Name == "Regeneration")
			{
				// Devdept only
				// We do not execute this because CurrentBlock.BoxSize is still undefined!
				bCalc = false;
			}

			// Common tail: build the size text if no branch already did, show it, then fit the
			// view and redraw, each step checked against _bIsLoaded.
			if (_bIsLoaded)
			{
				try
				{
					if (!_bIsLoaded)
						return;


					if (bCalc)
					{
						// A ComputeInfos completion has already filled sOutInfos, so no new
						// computation starts and that branch's text is shown.
						if (sOutInfos == "")
						{
							if (_vObjectSelectionViewport.Entities.Count > 0 || _vObjectSelectionViewport.Blocks.Count > 0)
							{
								if (_vObjectSelectionViewport.Entities.BoxSize != null)
								{
									// In 2D mode a metafile gets its bounding box on this thread.
									// Other 2D files start a ComputeInfos unit, leaving sOutInfos
									// empty so an empty text is shown now, and the handler runs
									// again with the "W x H" result.
									if (_vObjectSelectionViewport.Is2DMode)
									{
										if (bComputeInfos)
										{
											// compute a customBoundingBOX with no arcs
											devDept.Geometry.Point3D dP1 = new devDept.Geometry.Point3D();
											devDept.Geometry.Point3D dP2 = new devDept.Geometry.Point3D();
											devDept.Eyeshot.Environment.EvaluateBoundingBox(_vObjectSelectionViewport.Entities, out dP1, out dP2);
											UnfoldFileFormat.CustomBoundingBox cBox = new UnfoldFileFormat.CustomBoundingBox(dP1, dP2);
											sOutInfos = Math.Round(cBox._dBoxSizeX, 0).ToString().Replace(",", ".");
											sOutInfos = sOutInfos + " x " + Math.Round(cBox._dBoxSizeY, 0).ToString().Replace(",", ".");
										}
										else
										{
											ComputeInfos infos = new ComputeInfos(_vObjectSelectionViewport.Entities, _vObjectSelectionViewport.CurrentBlock.Units);
											_vObjectSelectionViewport.StartWork(infos);
										}
									}
									else
									{
										// A 3D preview shows width x height x depth from BoxSize;
										// Math.Round uses banker's rounding, so 120.4, 80.6 and
										// 2.5 give "120 x 81 x 2".
										sOutInfos = Math.Round(_vObjectSelectionViewport.Entities.BoxSize.X, 0).ToString().Replace(",", ".");
										sOutInfos = sOutInfos + " x " + Math.Round(_vObjectSelectionViewport.Entities.BoxSize.Y, 0).ToString().Replace(",", ".");
										sOutInfos = sOutInfos + " x " + Math.Round(_vObjectSelectionViewport.Entities.BoxSize.Z, 0).ToString().Replace(",", ".");

										WriteLog("Compute dim: " + sOutInfos);
									}
								}
							}
						}

						if (_bIsLoaded)
						{
							_vObjectSelectionViewport.DisplayText(sOutInfos);
						}
					}

					// ZoomFit moves the camera, so the near and far planes are adjusted afterwards
					// to match the new distance.
					if (_bIsLoaded)
						_vObjectSelectionViewport.ZoomFit();

					if (_bIsLoaded)
						_vObjectSelectionViewport.AdjustNearAndFarPlanes();

					if (_bIsLoaded)
					{
						// Restores the wait cursor set in ReadFile.
						this.Invalidate();
						this.Cursor = Cursors.Default;
					}

				}
				catch (devDept.Eyeshot.EyeshotException exc)
				{
					WriteLog("Exception found: " + exc.ToString());
				}
				catch (System.OutOfMemoryException exc)
				{
					WriteLog(exc.Message);
				}
				catch (System.NullReferenceException exc)
				{
					WriteLog(exc.Message);
				}
				catch (System.Exception exc)
				{
					WriteLog("Exception found: " + exc.ToString());
				}

				WriteLog("Event_WorkCompleted(): end");
			}
		}

		/// <summary>
		/// Only LinearDim entities with an empty DimStyle are changed, in place. Text height and
		/// arrow size are both set to 1.5% of the longest such distance, e.g. 400 gives 6, and two
		/// decimals are shown. Each label is then moved to the middle of its extension-line
		/// segment: the offset from its projection onto that segment is kept and added to the
		/// midpoint.
		/// </summary>
		private void CheckDimensions(ref devDept.Eyeshot.Translators.ReadAutodesk wu)
		{
			if (wu != null && wu.Entities != null)
			{
				List<devDept.Eyeshot.Entities.LinearDim> lDimList = new List<devDept.Eyeshot.Entities.LinearDim>();
				double dMaxDim = 0.0;
				foreach (var ent in wu.Entities)
				{
					if (ent.GetType().Name == "LinearDim")
					{
						var dim = ent as devDept.Eyeshot.Entities.LinearDim;
						if (string.IsNullOrEmpty(dim.DimStyle))
						{
							// set dimension stuff
							lDimList.Add(dim);
							// dMaxDim starts at 0, so if no distance is above zero the new height
							// stays 0.
							if (dim.Distance > dMaxDim)
								dMaxDim = dim.Distance;
						}
					}
				}
				if (lDimList.Count > 0)
				{
					// font height about 1.5% of the longest dim line
					double dNewHeight = 0.015 * dMaxDim;
					foreach (var dim in lDimList)
					{
						// set hight and arrow size
						dim.Height = dNewHeight;
						dim.ArrowheadSize = dNewHeight;
						dim.Precision = 2;

						// set label to center
						devDept.Geometry.Segment3D seg = new devDept.Geometry.Segment3D(dim.ExtLine1, dim.ExtLine2);
						devDept.Geometry.Point3D ptProj = dim.DimLinePosition.ProjectTo(seg);
						devDept.Geometry.Vector3D vecProj = new devDept.Geometry.Vector3D(ptProj, dim.DimLinePosition);
						dim.DimLinePosition = seg.MidPoint + vecProj;
					}
				}
			}
		}

		/// <summary>
		/// Creates the container that Dispose releases and sets scaling by font.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.Font;
		}

		/// <summary>
		/// Builds one Eyeshot viewport with its camera, grid, toolbar, mouse settings and icons,
		/// and adds it to a new CustomModel docked to fill the control. The size is taken from the
		/// control when it is constructed; Dock Fill then follows later resizes. Rendering flags
		/// come from UnfoldSettings, and BeginInit/EndInit and SuspendLayout/ResumeLayout bracket
		/// the setup so it is applied together.
		/// </summary>
		private void InitializeViewport()
		{
			int nWidth = this.Size.Width;
			int nHeight = this.Size.Height;
			bool bZoomInvert = false;

			devDept.Graphics.BackgroundSettings backgroundSettings = new devDept.Graphics.BackgroundSettings(devDept.Graphics.backgroundStyleType.BottomToTopGradient, Color.FromArgb(245, 245, 245), Color.White, Color.FromArgb(102, 163, 210), 0.75, null, devDept.Graphics.colorThemeType.Auto, 0.3);
			devDept.Eyeshot.Camera camera = new devDept.Eyeshot.Camera(new devDept.Geometry.Point3D(-202.69967216157306, 351.0861308613995, -113.75043402991804), 100.0, new devDept.Geometry.Quaternion(0.12940952255126034, 0.2241438680420134, 0.4829629131445341, 0.8365163037378079), devDept.Graphics.projectionType.Perspective, 50.0, 2.0, false, 0.001);
			devDept.Eyeshot.ToolBar toolBar = CustomToolbar.CreateToolbar();
			devDept.Eyeshot.Grid grid = new devDept.Eyeshot.Grid(new devDept.Geometry.Point2D(-100.0, -100.0), new devDept.Geometry.Point2D(100.0, 100.0), 10.0, new devDept.Geometry.Plane(new devDept.Geometry.Point3D(0.0, 0.0, 0.0), new devDept.Geometry.Vector3D(0.0, 0.0, 1.0)), Color.FromArgb(127, 128, 128, 128), Color.FromArgb(127, 90, 90, 90), Color.FromArgb(127, 90, 90, 90), true, true, false, false, 10, 100, 5, Color.FromArgb(127, 90, 90, 90), Color.Transparent, true);
			devDept.Eyeshot.RotateSettings rotateSettings = new devDept.Eyeshot.RotateSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.None), 10.0, true, 1.0, devDept.Eyeshot.rotationType.Trackball, devDept.Eyeshot.rotationCenterType.CursorLocation, new devDept.Geometry.Point3D(0.0, 0.0, 0.0), false);
			devDept.Eyeshot.ZoomSettings zoomSettings = new devDept.Eyeshot.ZoomSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.Shift), 25, true, devDept.Eyeshot.zoomStyleType.AtCursorLocation, bZoomInvert, 1.0, Color.DeepSkyBlue, devDept.Eyeshot.Camera.perspectiveFitType.Accurate, false, 10, true);
			devDept.Eyeshot.PanSettings panSettings = new devDept.Eyeshot.PanSettings(new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Middle, devDept.Eyeshot.modifierKeys.Ctrl), 25, true);
			devDept.Eyeshot.NavigationSettings navigationSettings = new devDept.Eyeshot.NavigationSettings(devDept.Eyeshot.Camera.navigationType.Examine, new devDept.Eyeshot.MouseButton(devDept.Eyeshot.mouseButtonsZPR.Left, devDept.Eyeshot.modifierKeys.None), new devDept.Geometry.Point3D(-1000.0, -1000.0, -1000.0), new devDept.Geometry.Point3D(1000.0, 1000.0, 1000.0), 8.0, 50.0, 50.0);
			devDept.Eyeshot.Viewport.SavedViewsManager savedViews = new devDept.Eyeshot.Viewport.SavedViewsManager(8);

			devDept.Eyeshot.Viewport viewport = new devDept.Eyeshot.Viewport(new Point(0, 0), new Size(nWidth, nHeight), backgroundSettings, camera, new devDept.Eyeshot.ToolBar[] { toolBar }, devDept.Eyeshot.displayType.Rendered, true, false, false, false, new devDept.Eyeshot.Grid[] { grid }, false, rotateSettings, zoomSettings, panSettings, navigationSettings, savedViews, devDept.Eyeshot.viewType.Isometric);
			devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon = new devDept.Eyeshot.CoordinateSystemIcon(Color.Black, Color.FromArgb(80, 80, 80), Color.FromArgb(80, 80, 80), Color.OrangeRed, "Origin", "X", "Y", "Z", true, devDept.Eyeshot.coordinateSystemPositionType.BottomLeft, 37, true);
			devDept.Eyeshot.OriginSymbol originSymbol = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, Color.Black, Color.Red, Color.Green, Color.Blue, "Origin", "X", "Y", "Z", false, null, true);
			devDept.Eyeshot.ViewCubeIcon viewCubeIcon = new devDept.Eyeshot.ViewCubeIcon();

			_vObjectSelectionViewport = new CustomModel();
			((System.ComponentModel.ISupportInitialize)_vObjectSelectionViewport).BeginInit();
			this.SuspendLayout();

			_vObjectSelectionViewport.AllowDrop = true;
			_vObjectSelectionViewport.AskForAntiAliasing = UnfoldSettings.SettingsManager.AskForAntiAliasing;
			_vObjectSelectionViewport.AskForDirect3DLevel9_3 = UnfoldSettings.SettingsManager.AskForDirect3DLevel9_3;
			_vObjectSelectionViewport.AskForHardwareAcceleration = UnfoldSettings.SettingsManager.AskForHardwareAcceleration;
			_vObjectSelectionViewport.Cursor = Cursors.Default;
			_vObjectSelectionViewport.Dock = DockStyle.Fill;
			_vObjectSelectionViewport.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			_vObjectSelectionViewport.ForeColor = SystemColors.ControlText;
			_vObjectSelectionViewport.Location = new Point(0, 0);
			_vObjectSelectionViewport.Margin = new Padding(4);
			_vObjectSelectionViewport.Name = "vObjectSelectionViewport";
			_vObjectSelectionViewport.Size = new Size(nWidth, nHeight);
			_vObjectSelectionViewport.TabIndex = 0;
			_vObjectSelectionViewport.Text = "vObjectSelectionViewport";
			_vObjectSelectionViewport.CurrentBlock.Units = UnfoldFileFormat.ViewportManager.Units;

			coordinateSystemIcon.LabelFont = new Font("Tahoma", 8.25f);
			viewport.CoordinateSystemIcon = coordinateSystemIcon;
			viewport.Legends = new devDept.Eyeshot.Legend[0];
			originSymbol.LabelFont = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Regular, GraphicsUnit.Point, 0);
			// Replaces the first origin symbol of the new viewport with the one built above.
			viewport.OriginSymbols[0] = originSymbol;
			viewCubeIcon.Font = null;
			viewCubeIcon.InitialRotation = new devDept.Geometry.Quaternion(0.0, 0.0, 0.0, 1.0);
			viewport.ViewCubeIcon = viewCubeIcon;
			_vObjectSelectionViewport.Viewports.Add(viewport);

			this.AutoScaleDimensions = new SizeF(8f, 16f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(_vObjectSelectionViewport);
			this.Margin = new Padding(4);
			this.Name = "MyOpenFileDialogControl";
			this.Size = new Size(nWidth, nHeight);
			((System.ComponentModel.ISupportInitialize)_vObjectSelectionViewport).EndInit();
			this.ResumeLayout(false);

			// WorkCompleted is raised only for units started with StartWork; inline reads in
			// ReadFile call the handler themselves.
			_vObjectSelectionViewport.WorkCompleted += Event_WorkCompleted;
			_vObjectSelectionViewport.WorkCancelled += _vObjectSelectionViewport_WorkCancelled;
			_vObjectSelectionViewport.WorkFailed += _vObjectSelectionViewport_WorkFailed;

			// Done after the viewport is added and EndInit runs, so ActiveViewport refers to the
			// viewport built above.
			_vObjectSelectionViewport.ActiveViewport.Grid.Visible = false;
			_vObjectSelectionViewport.ActiveViewport.ViewCubeIcon.Visible = true;
			_vObjectSelectionViewport.ActiveViewport.CoordinateSystemIcon.Visible = false;
			_vObjectSelectionViewport.ActiveViewport.ToolBar.Visible = true;
		}

		/// <summary>
		/// Failures are only logged, with no text shown in the viewport.
		/// </summary>
		private void _vObjectSelectionViewport_WorkFailed(object sender, devDept.Eyeshot.WorkFailedEventArgs e)
		{
			WriteLog("Work failed(): exception" + e.Exception);
			WriteLog("Work failed(): error" + e.Error);
		}

		/// <summary>
		/// Raised after CancelWork from ReadFile or Unload, and only logged.
		/// </summary>
		private void _vObjectSelectionViewport_WorkCancelled(object sender, EventArgs e)
		{
			WriteLog("Work Cancelled()");
		}
	}
}
