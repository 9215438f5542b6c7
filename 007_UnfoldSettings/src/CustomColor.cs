namespace UnfoldSettings
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Drawing;

    /// <summary>
    /// Hands out part colours read from Part_Colors_PF.dat, cycling through them in file order.
    /// </summary>
    public class CustomColor
    {
        public static Color _cProtectiveFilmColor = Color.Aqua;
        /// <summary>
        /// Static, so every instance shares one list and one position; constructing a new instance
        /// reloads the file and rewinds the cycle for all.
        /// </summary>
        static List<Color> _lColors = null;
        static int _iCurrentColorIndex = -1;

        public CustomColor()
        {
            Init();
        }

        private void Init()
        {
            _lColors = new List<Color>();
            _iCurrentColorIndex = -1;

            String sInstallationFolder = SettingsManager.GetGalvaliaInstallPath();
            if (!String.IsNullOrEmpty(sInstallationFolder))
            {
                // Looks first in the install folder, then falls back to the folder of this
                // assembly. When the install path is empty, neither place is searched and the list
                // stays empty.
                String sFileName = Path.Combine(sInstallationFolder, @"Part_Colors_PF.dat");
                if (!File.Exists(sFileName))
                {
                    // sFileName doesnot exists. Try in the assembly directory
                    Assembly assem = Assembly.GetExecutingAssembly();
                    Int32 iIndex = assem.Location.LastIndexOf('\\');
                    sInstallationFolder = assem.Location.Substring(0, iIndex);
                    sFileName = Path.Combine(sInstallationFolder, @"Part_Colors_PF.dat");
                }
                if (File.Exists(sFileName))
                {
                    using (StreamReader sr = new StreamReader(sFileName))
                    {
                        String sLine = null;
                        String sSubLine = null;
                        Int32 iIndex = 0;
                        Int32[] iRGB = new Int32[3];
                        while (!sr.EndOfStream)
                        {
                            sLine = sr.ReadLine();
                            // Any line containing "R,V,B" is treated as a header and skipped.
                            if (sLine.Contains("R,V,B")) // Detect Header
                                continue;

                            // Each line must hold three comma-separated values. A line with fewer
                            // than two commas makes Substring throw, because IndexOf returns -1.
                            iIndex = sLine.IndexOf(',');
                            sSubLine = sLine.Substring(0, iIndex);
							// A failed parse leaves 0 in that slot. Values outside 0 to 255 make
							// Color.FromArgb throw.
							Int32.TryParse(sSubLine, out iRGB[0]);
                            sLine = sLine.Substring(iIndex+1);
                            
                            iIndex = sLine.IndexOf(',');
                            sSubLine = sLine.Substring(0, iIndex);
							Int32.TryParse(sSubLine, out iRGB[1]);
                            sSubLine = sLine.Substring(iIndex +1);
							Int32.TryParse(sSubLine, out iRGB[2]);

                            Color readColor = Color.FromArgb(255, iRGB[0], iRGB[1], iRGB[2]);
                            // Colours that match the protective film colour by RGB are dropped, so
                            // parts are never drawn in that colour.
                            if( readColor.R != _cProtectiveFilmColor.R
                                || readColor.G != _cProtectiveFilmColor.G
                                || readColor.B != _cProtectiveFilmColor.B)
                            {
                                _lColors.Add(readColor);
                            }
                        } // End While
                        sr.Close();
                    } // End Using
                } // End If
            } // End If
        }

        /// <summary>
        /// Advances before reading, so after a reset the first call returns entry 0. With entries
        /// A, B, C, calls return A, B, C, A, and so on. An empty list always gives LightCyan.
        /// </summary>
        public Color GetUnsedColor()
        {
            _iCurrentColorIndex++;
            if (_lColors.Count == 0)
            {
                return Color.LightCyan;
            }
            if (_iCurrentColorIndex >= _lColors.Count)
            {
                _iCurrentColorIndex = 0;
            }
            return _lColors[_iCurrentColorIndex];
        }

        /// <summary>
        /// Restarts the cycle without rereading the file.
        /// </summary>
        public void Reset()
        {
            _iCurrentColorIndex = -1;
        }

    }
}
