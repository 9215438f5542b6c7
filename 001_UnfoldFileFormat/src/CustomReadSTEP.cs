using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnfoldSettings;

namespace UnfoldFileFormat
{
	public static class CustomReadSTEP
	{
		#region Public Members

		public static linearUnitsType _StepFileUnits;

		#endregion Public Members

		#region Public Methods

		/// <summary>
		/// Scans lines until the first CONVERSION_BASED_UNIT with two values and a known name and records
		/// that unit in _StepFileUnits. If there is no such line, the unit stays
		/// Undefined. The returned value is always -1; read the static field for the result.
		/// </summary>
		public static int GetUnitFromSTEPFile(string sFileName)
		{
			int iRes = -1;
			_StepFileUnits = linearUnitsType.Undefined;
			if (File.Exists(sFileName))
			{
				using (StreamReader sr = new StreamReader(sFileName, Encoding.Default))
				{
					while (!sr.EndOfStream)
					{
						string sLine = sr.ReadLine();
						if (sLine.Contains("CONVERSION_BASED_UNIT"))
						{
							ParseTag(sLine, "CONVERSION_BASED_UNIT", out string sValue1, out string sValue2);
							if (sValue1 != null && sValue2 != null)
							{
								if (sValue1 == "INCH")
								{
									_StepFileUnits = linearUnitsType.Inches;
									break;
								}
								else if (sValue1 == "METRE")
								{
									_StepFileUnits = linearUnitsType.Meters;
									break;
								}
								else if (sValue1 == "MILS")
								{
									_StepFileUnits = linearUnitsType.Mils;
									break;
								}
								else
								{
									// Conversion units whose name is not recognized (such as
									// angle units) are skipped.
									continue;
								}
							}
						}
					}
					sr.Close();
				}
			}
			if (LogCustomManager.NeedLog())
			{
				LogCustomManager.WriteLog(new List<string> { "X: ReadSTEPFile()", "FileNames:  " + sFileName }, true);
			}
			return iRes;
		}

		/// <summary>
		/// Reads the first parenthesized, comma-separated pair after the tag. For "TAG(’INCH’,x)"
		/// it gives INCH and x. Anything other than exactly two items leaves both outputs null.
		/// </summary>
		public static void ParseTag(string sInput, string sTag, out string sValue1, out string sValue2)
		{
			sValue1 = null;
			sValue2 = null;
			if (sInput != null && sTag != null)
			{
				int iStart = sInput.IndexOf(sTag);
				if (iStart < 0)
				{
					return;
				}

				iStart += sTag.Length;
				string sTmp = sInput.Substring(iStart);
				
				int i0 = sTmp.IndexOf('(') + 1;
				// A missing ')' makes i1 equal -2, which this test rejects. A missing '(' makes i0
				// equal 0, which still passes.
				int i1 = sTmp.IndexOf(')') - 1;
				if (i0 > -1 && i1 > -1)
				{
					
					sTmp = sTmp.Substring(i0, i1 - i0 + 1);
					var sTmp2 = StringProcess.GetData(sTmp, ',');
					if (sTmp2.Count == 2)
					{
						sValue1 = Clean(sTmp2[0]);
                        sValue2 = Clean(sTmp2[1]);
                    }
				}
			}
		}

		/// <summary>
		/// Removes all spaces and single quotes, not just those at the ends.
		/// </summary>
		public static string Clean(string sValue)
		{
			string result = sValue.Clone() as string;
			result = result.Replace(" ", "");
			result = result.Replace("'", "");
			return result;
		}

		#endregion Public Methods
	}
}
