/*
 * Reads a text file of vertex coordinates, one point per line, and builds one mesh that is added
 * to the reader's entities. PFDoWork runs as the background work, calls ReadFile and reports its
 * success through the work result. Every three consecutive lines form one triangle.
 */
using log4net;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GalviLia.FileIO.Readers
{
  public class Read3dLtr : PFReaderAsync
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public Read3dLtr(string FilePath) : base(FilePath)
    {

    }


    protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
    {
      logger.Debug("3d162 reader PFDoWork Enter");
      if (doWorkEventArgs != null)
      {
        // The result starts as true and is set to false only when ReadFile fails; a null args
        // object skips reporting.
        doWorkEventArgs.Result = true;
      }
      if (!ReadFile(FileName) && doWorkEventArgs != null)
      { 
        doWorkEventArgs.Result = false;
      }
      logger.Debug("3d162 reader PFDoWork Exit");
    }

    private bool ReadFile(string filePath)
    {
      var Success = false;

      string[] lines = File.ReadAllLines(filePath);

      string[] strLine;

      // A copy of the invariant culture with "." as the decimal separator makes "1.5" parse the
      // same way on any machine locale.
      System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;
      ci.NumberFormat.NumberDecimalSeparator = ".";

      List<Point3D> Vertexies = new List<Point3D>(lines.Length - 1);

      List<string> tmpStrLine = new List<string>();
      // read vertexies
      foreach (var strTmp in lines)
      {
        strLine = strTmp.Split(new char[] { ',' });
        // Fields are split on commas first; with fewer than three, the line is split on spaces and
        // empty pieces from repeated spaces are dropped, so "1 2  3" gives three fields.
        if (strLine.Length < 3)
        {
          strLine = strTmp.Split(new char[] { ' ' });
          tmpStrLine.Clear();
          foreach (var str in strLine)
          {
            if (!string.IsNullOrEmpty(str))
            {
              tmpStrLine.Add(str);
            }
          }
          strLine = tmpStrLine.ToArray();
        }

        // Fields beyond the third are ignored; any line with fewer than three fields, including a
        // blank line, ends the read with false and adds no mesh.
        if (strLine.Length >= 3)
        {
          var Points = new Point3D(Convert.ToDouble(strLine[0], ci), Convert.ToDouble(strLine[1], ci), Convert.ToDouble(strLine[2], ci));
          Vertexies.Add(Points);
        }
        else
        {
          //Wrong data
          return Success;
        }
      }

      //Create Triangles 
      List<SmoothTriangle> smoothT = new List<SmoothTriangle>(Vertexies.Count - 1);

      // If the vertex count is not a multiple of three, the leftover vertices at the end do not
      // form a triangle.
      for (int idx = 0; idx + 2 < Vertexies.Count; idx += 3)
      {
        // Triangle k uses vertex indices 3k, 3k+1 and 3k+2, so seven vertices give (0,1,2) and
        // (3,4,5).
        smoothT.Add(new SmoothTriangle(idx, idx + 1, idx + 2));
      }

      // Create a Mesh assigning the Vertexies and Triangles
      Mesh impMesh = new Mesh
      {
        Vertices = Vertexies.ToArray(),
        Triangles = smoothT.ToArray()
      };

      impMesh.Weld();
      impMesh.Color = Color.Snow;
      impMesh.ColorMethod = colorMethodType.byLayer;

      AddEntity(impMesh);

      Success = true;
      return Success;
    }

  }
}
