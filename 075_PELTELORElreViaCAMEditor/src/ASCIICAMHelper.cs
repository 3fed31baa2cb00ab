using System;

using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.CAMObject;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.IO;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.CAMEditor
{
 public class ASCIICAMhelper
 {
  public ASCIICAMhelper()
  {
  }

  /// <summary>
  /// Reads the header, key points and tappet records in the order WriteCamFile writes them. Returns
  /// false for a target that is not an ICAMObject3, zero key points, an object type other than 3, a
  /// tappet track that cannot be appended, or any exception while reading. The master range is
  /// assigned before those checks, so a rejected file can still have changed it.
  /// </summary>
  public bool ReadCamFile(ICAMObject co, string str)
  {
   ICAMObject3 co3 = co as ICAMObject3;
   if (co3 == null)
    return false;
   FileStream file = new FileStream(str, FileMode.Open, FileAccess.Read);
   BinaryReader br = new BinaryReader(file);
   if (br == null)
    return false;

   try
   {
    ulong ulFormatVersion = ReadUnsignedLong(ref br);
    ulong ulObjectType = ReadUnsignedLong(ref br);
    // Version 2 files carry one extra header field, which WriteCamFile writes as 0; it is read and
    // dropped, and version 1 files lack it.
    if (ulFormatVersion > 1)
     ReadUnsignedLong(ref br);
    ulong ulNumberOfKeyPoints = ReadUnsignedLong(ref br);
    co.Dimension.dMasterStart = ReadDouble(ref br);
    co.Dimension.dMasterEnd = ReadDouble(ref br);
    ulong ulNumberOfTappets = ReadUnsignedLong(ref br);

    bool bPeriodic = co.Periodic;
    co.Periodic = false;
    if (ulNumberOfKeyPoints < 1)
     return false;

    if (ulObjectType != 3)
     return false;

    
    // Deleting index 1 repeatedly leaves only the first and last points. These are moved to the
    // master bounds and later overwritten by the first and last key points.
    while (co.NumberOfPoints > 2)
     co.DeleteObject(co.GetPoint(1));

    while (co3.NumberOfTappetTracks > 0)
     co3.DeleteObject(co3.GetTappetTrack(0));

    ICAMPoint np = (ICAMPoint)co.GetPoint(0).Clone();
    np.X = co.Dimension.dMasterStart;
    co.ModifyPoint(co.GetPoint(0), np);
    np = (ICAMPoint)co.GetPoint(co.NumberOfPoints - 1).Clone();
    np.X = co.Dimension.dMasterEnd;
    co.ModifyPoint(co.GetPoint(co.NumberOfPoints - 1), np);

    co.Period = Math.Abs(co.GetPoint(co.NumberOfPoints - 1).Y - co.GetPoint(0).Y);

    // Key point 0 and the last key point overwrite the kept end points, and every other key point
    // is inserted. The slave range only widens, to the minimum and maximum of its current bounds
    // and every key point's Y.
    for (int i = 0; i < (int)ulNumberOfKeyPoints; i++)
    {
     np = (ICAMPoint)co.GetPoint(0).Clone();
     np.X = ReadDouble(ref br);
     np.Y = ReadDouble(ref br);
     np.V = ReadDouble(ref br);
     np.A = ReadDouble(ref br);
     np.J = 0;
     if (i == 0 || i == (int)ulNumberOfKeyPoints -1)
     {
      co.Dimension.dSlaveStart = System.Math.Min(co.Dimension.dSlaveStart, np.Y);
      co.Dimension.dSlaveEnd = System.Math.Max(co.Dimension.dSlaveEnd, np.Y);
      co.ModifyPoint(co.GetPoint(i), np);
     }
     else
     {
      co.Dimension.dSlaveStart = System.Math.Min(co.Dimension.dSlaveStart, np.Y);
      co.Dimension.dSlaveEnd = System.Math.Max(co.Dimension.dSlaveEnd, np.Y);
      co.InsertPoint(np.X, np.Y, np.V, np.A, 0);
     }
    }
    // The period is the Y distance between the end points, falling back to the slave span and then
    // to 360 when that is zero. For example, end Y values of 10 and 10 with a slave range of 0..90
    // give 90.
    if (bPeriodic)
    {
     double dperiod = Math.Abs(co.GetPoint(0).Y - co.GetPoint(co.NumberOfPoints-1).Y);
     if (dperiod == 0)
      dperiod = co.Dimension.dSlaveEnd - co.Dimension.dSlaveStart;
     if (dperiod == 0)
      dperiod = 360;
     co.Period = dperiod;
     co.Periodic = true;
    }
    // Tappet record: edge type, two unused unsigned fields, track ID, position, action. Type 0
    // sets only the positive pass, 2 only the negative and 1 both. The action is stored as the
    // enum value minus one, so +1 maps it back. A track is created the first time its ID appears.
    for (int i=0;i<(int)ulNumberOfTappets;i++)
    {
     int tapptype = ReadSignedInteger(ref br);
     ulong tapppos = ReadUnsignedLong(ref br);
     ulong tappcount = ReadUnsignedLong(ref br);
     int trackid = ReadSignedInteger(ref br);
     double pos = ReadDouble(ref br);
     int action = ReadSignedInteger(ref br);
     if (co3.GetTappetTrackByID(trackid) == null)
     {
      if (!co3.AppendTappetTrack(trackid))
       return false;
     }
     ICAMTappetTrack track = co3.GetTappetTrackByID(trackid);
     int indx = track.InsertTappet(pos);
     ICAMTappet tappet = track.GetTappet(indx);
     if (tapptype == 0 || tapptype == 1)
      tappet.PositivePass.ActionType = (CAMTappetActionType)(action +1);
     else
      tappet.PositivePass.ActionType = CAMTappetActionType.CAM_TAPPET_NONE;
     if (tapptype == 1 || tapptype == 2)
      tappet.NegativePass.ActionType = (CAMTappetActionType)(action +1);
     else
      tappet.NegativePass.ActionType = CAMTappetActionType.CAM_TAPPET_NONE;
    }
    return true;
   }
   catch
   {
    return false;
   }
   finally
   {
    br.Close();
    file.Close();
   }
  }

  /// <summary>
  /// Writes format version 2, object type 3 and the extra zero field, then the point count, master
  /// range, tappet record count, each point's X, Y, V and A, and finally the tappet records. The
  /// file is created or truncated.
  /// </summary>
  public bool WriteCamFile(ICAMObject co, string str)
  {
   ICAMObject3 co3 = co as ICAMObject3;
   if (co3 == null)
    return false;
   FileStream file = new FileStream(str, FileMode.Create);
   BinaryWriter bw = new BinaryWriter(file);
   if (bw == null)
    return false;

   WriteUnsignedLong(2, ref bw); // format version
   WriteUnsignedLong(3, ref bw); // object type
   WriteUnsignedLong(0, ref bw);
   WriteUnsignedLong((ulong)co.NumberOfPoints, ref bw);
   WriteDouble(co.Dimension.dMasterStart, ref bw);
   WriteDouble(co.Dimension.dMasterEnd, ref bw);
   // This count must equal the number of records the second loop writes, or the reader would run
   // out of step. A tappet with the same non-NONE action on both passes is one record, otherwise
   // each non-NONE pass is one, and a tappet with both passes NONE writes nothing.
   int tappetscount = 0;
   for (int ttrack = 0; ttrack < co3.NumberOfTappetTracks; ttrack++)
   {
    ICAMTappetTrack track = co3.GetTappetTrack(ttrack);
    for (int tpets = 0; tpets < track.NumberOfTappets; tpets++)
    {
     ICAMTappet tappet = track.GetTappet(tpets);
     if (tappet.NegativePass.ActionType == tappet.PositivePass.ActionType && tappet.NegativePass.ActionType != CAMTappetActionType.CAM_TAPPET_NONE)
      tappetscount++;
     else
     {
      if (tappet.NegativePass.ActionType != CAMTappetActionType.CAM_TAPPET_NONE)
       tappetscount++;
      if (tappet.PositivePass.ActionType != CAMTappetActionType.CAM_TAPPET_NONE)
       tappetscount++;
     }
    }
   }
   WriteUnsignedLong((ulong)tappetscount, ref bw);
   
   for (int i = 0; i < co.NumberOfPoints; i++)
   {
    ICAMPoint point = co.GetPoint(i);
    WriteDouble(point.X, ref bw);
    WriteDouble(point.Y, ref bw);
    WriteDouble(point.V, ref bw);
    WriteDouble(point.A, ref bw);
   }

   for (int ttrack=0; ttrack< co3.NumberOfTappetTracks;ttrack++)
   {
    ICAMTappetTrack track = co3.GetTappetTrack(ttrack);
    for (int tpets=0;tpets <track.NumberOfTappets;tpets++)
    {
     ICAMTappet tappet = track.GetTappet(tpets);
     // The edge codes are the ones ReadCamFile decodes: 1 for both passes, 2 for the negative pass
     // only, 0 for the positive pass only.
     if (tappet.NegativePass.ActionType == tappet.PositivePass.ActionType && tappet.NegativePass.ActionType != CAMTappetActionType.CAM_TAPPET_NONE)
     {
      WriteSignedInteger(1, ref bw); //both edges
      WriteUnsignedLong(0, ref bw);
      WriteUnsignedLong(0, ref bw);
      WriteSignedInteger(track.ID, ref bw);
      WriteDouble(tappet.X, ref bw);
      WriteSignedInteger((int)tappet.NegativePass.ActionType -1, ref bw);
     }
     else
     {
      if (tappet.NegativePass.ActionType != CAMTappetActionType.CAM_TAPPET_NONE)
      {
       WriteSignedInteger(2, ref bw); //negative edge
       WriteUnsignedLong(0, ref bw);
       WriteUnsignedLong(0, ref bw);
       WriteSignedInteger(track.ID, ref bw);
       WriteDouble(tappet.X, ref bw);
       WriteSignedInteger((int)tappet.NegativePass.ActionType - 1, ref bw);
      }
      if (tappet.PositivePass.ActionType != CAMTappetActionType.CAM_TAPPET_NONE)
      {
       WriteSignedInteger(0, ref bw); //positive edge
       WriteUnsignedLong(0, ref bw);
       WriteUnsignedLong(0, ref bw);
       WriteSignedInteger(track.ID, ref bw);
       WriteDouble(tappet.X, ref bw);
       WriteSignedInteger((int)tappet.PositivePass.ActionType - 1, ref bw);
      }
     }
    }
   }
   bw.Close();
   file.Close();
   return true; 
  }

  /// <summary>
  /// Loads x/y rows, asks how many points to keep and rebuilds the cam from them. Cancelling the
  /// dialog returns true without touching the object; X values out of order, two or fewer rows, or
  /// an exception return false.
  /// </summary>
  public bool ReadASCIIFile(ICAMObject co, string str)
  {
   ICAMObject3 co3 = co as ICAMObject3;
   if (co3 == null)
    return false;
   IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC(); 
   List<double> xl = new List<double>();
   List<double> yl = new List<double>();
   double dMin = 1.0E10;
   double dMax = -1.0E10;
   double sMin = 1.0E10;
   double sMax = -1.0E10;

   try
   {
    StreamReader srascii = new StreamReader(str);
    while (!srascii.EndOfStream)
    {
     string line = srascii.ReadLine();
     int i = -1;
     // The separator is the first ';', else the first tab, else the first ','. A line is skipped
     // when no separator is found or it is the first or last character.
     i = line.IndexOf(';');
     if (i == -1)
      i = line.IndexOf('\t');
     if (i == -1)
      i = line.IndexOf(',');
     if (i > 0 && i < line.Length -1)
     {
      string x = line.Substring(0, i);
      string y = line.Substring(i+1);
      double dx = 0;
      double dy = 0;
      try
      {
       object ox = null, oy = null;
       TypeClass tya = default(TypeClass), tyb = default(TypeClass);
       // Text without '.' is parsed as an integer, and other text goes through the IEC converter.
       // A value that fails to parse stays 0 because the inner catch is empty, and its row is
       // still kept.
       if (x.IndexOf('.') == -1)
        dx = long.Parse(x);
       else
       {
        conv.GetReal(x, ref ox, ref tya);
        dx = Convert.ToDouble(ox);
       }
       if (y.IndexOf('.') == -1)
        dy = long.Parse(y);
       else
       {
        conv.GetReal(y, ref oy, ref tyb);
        dy = Convert.ToDouble(oy);
       }
      }
      catch
      {
      }
      // X must not decrease. Equal neighbours pass, so 0, 1, 1, 2 is accepted, while 0, 2, 1
      // aborts.
      if (xl.Count > 0)
      {
       if (xl[xl.Count-1] > dx)
       {
        srascii.Close();
        return false;
       }
      }
      xl.Add(dx);
      yl.Add(dy);
      dMin = System.Math.Min(dMin, dx);
      dMax = System.Math.Max(dMax, dx);
      sMin = System.Math.Min(sMin, dy);
      sMax = System.Math.Max(sMax, dy);
     }
    }
    srascii.Close();
    //greater than 2, because the first and last points existing per default
    if (xl.Count <= 2)
     return false;
    int numPoints = 0;
    // The dialog's range runs from 2 to the row count, preset to keep every row.
    NumberPointsDialog fru = new NumberPointsDialog();
    fru.Min = 2;
    fru.Max = xl.Count;
    fru.Value = xl.Count;
    if (fru.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
     numPoints = fru.Value;
    else
    {
     fru.Dispose();
     return true;
    }
    fru.Dispose();
    bool bPeriodic = co.Periodic;
    co.Periodic = false;
    // The master range is replaced by the X span, while the slave range only widens to include the
    // Y span.
    co.Dimension.dMasterStart = dMin;
    co.Dimension.dMasterEnd = dMax;
    co.Dimension.dSlaveStart = Math.Min(co.Dimension.dSlaveStart, sMin);
    co.Dimension.dSlaveEnd = Math.Max(co.Dimension.dSlaveEnd, sMax);
    while (co.NumberOfPoints > 2)
     co.DeleteObject(co.GetPoint(1));
    while (co3.NumberOfTappetTracks > 0)
     co3.DeleteObject(co3.GetTappetTrack(0));
    // Interior velocity is the central difference: rows (0,0), (1,2), (2,6) give V = (6-0)/(2-0) =
    // 3 at x=1. The end points use one-sided differences and keep their cloned V when the X gap is
    // under 1e-8.
    for (int i = 0; i < xl.Count; i++)
    {
     if (i>0 && i < xl.Count -1)
      co.InsertPoint((double)xl[i], (double)yl[i], ((double)yl[i + 1] - (double)yl[i - 1]) / ((double)xl[i + 1] - (double)xl[i - 1]), 0, 0);
     else
     {
      ICAMPoint np = (ICAMPoint)co.GetPoint(0).Clone();
      np.X = (double)xl[i];
      np.Y = (double)yl[i];
      if (i == 0)
      {
       if (Math.Abs((double)xl[1] - (double)xl[0]) > 1e-08)
        np.V = ((double)yl[1] - (double)yl[0]) / ((double)xl[1] - (double)xl[0]);
      }
      else if (i == xl.Count - 1)
      {
       if (Math.Abs((double)xl[i] - (double)xl[i - 1]) > 1e-08)
        np.V = ((double)yl[i] - (double)yl[i - 1]) / ((double)xl[i] - (double)xl[i - 1]);
      }
      co.ModifyPoint(i, np);
     }
    }
    if (bPeriodic)
    {
     double dperiod = Math.Abs(co.GetPoint(0).Y - co.GetPoint(co.NumberOfPoints - 1).Y);
     if (dperiod == 0)
      dperiod = co.Dimension.dSlaveEnd - co.Dimension.dSlaveStart;
     if (dperiod == 0)
      dperiod = 360;
     co.Period = dperiod;
     co.Periodic = true;
    }
    // Accelerations apply the same difference scheme to the velocities just stored, so this pass
    // must run after the point-building loop. Where an X gap is under 1e-8, A stays as cloned.
    for (int i = 0; i < xl.Count; i++)
    {
     ICAMPoint np = (ICAMPoint)co.GetPoint(i).Clone();
     ICAMPoint prev = co.GetPoint(i - 1);
     ICAMPoint act = co.GetPoint(i);
     ICAMPoint next = co.GetPoint(i + 1);
     if (i == 0)
     {
      if (Math.Abs(next.X - act.X) > 1e-08)
       np.A = (next.V - act.V)/(next.X - act.X);
     }
     else if (i == xl.Count - 1)
     {
      if (Math.Abs(act.X - prev.X) > 1e-08)
       np.A = (act.V - prev.V) / (act.X - prev.X);
     }
     else if (Math.Abs(next.X - prev.X) > 1e-08)
      np.A = (next.V - prev.V) / (next.X - prev.X);
     co.ModifyPoint(i, np);
    }
    // Interior points are removed spread evenly over the curve, walking from high index to low so
    // indices not yet visited stay valid. Index 0 and the last point are never deleted.
    // pointcount counts the interior points, the ones that may go: with all points counted and
    // one more to delete, the kept count missed the prompt's (e.g. 4 of 3 kept 2).
    int pointcount = co.NumberOfPoints - 2;
    // Example: 5 rows with 3 to keep give pointcount 3 and deletecount 2. At i=3, 0*3 < 2*1, so it
    // is deleted; at i=2, 1*3 < 2*2, deleted; at i=1, 2*3 < 2*3 fails. Indices 0, 1 and 4 remain.
    int deletecount = co.NumberOfPoints - numPoints;
    int deleted = 0;
    for (int i = xl.Count-2; i > 0; i--)
    {
     if (deleted * pointcount < deletecount * ((xl.Count - i) - 1))
     {
      co.DeleteObject(co.GetPoint(i));
      deleted++;
     }
    }
   }
   catch
   {
    return false;
   }
   return true;
  }

  /// <summary>
  /// Samples iNumberOfPoints master positions evenly from start to end, both included, and writes
  /// each as "x; y" with CalcSlaveValue's result; ReadASCIIFile splits that form at the ';'. A
  /// range of 0..360 with 5 points writes x = 0, 90, 180, 270, 360.
  /// </summary>
  public bool WriteASCIIFile(ICAMObject co, string str, int iNumberOfPoints)
  {
   ICAMObject3 co3 = co as ICAMObject3;
   if (co3 == null)
    return false;
   IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal);
   try
   {
    StreamWriter swascii = new StreamWriter(str);
    for (int i = 0; i < iNumberOfPoints; i++)
    {
     double dmaster = co.Dimension.dMasterStart + (co.Dimension.dMasterEnd - co.Dimension.dMasterStart) * i / (iNumberOfPoints-1);
     swascii.Write(conv.GetReal(dmaster, TypeClass.LReal));
     swascii.Write("; ");
     swascii.WriteLine(conv.GetReal(co.CalcSlaveValue(dmaster), TypeClass.LReal));
     swascii.Flush();
    }
    swascii.Close();
   }
   catch
   {
    return false;
   }
   return true;
  }

  /// <summary>
  /// Returns the CAM object of the active view when that view is a CAMEditor, else null. With
  /// bToModify set, the current state goes to SaveCAMForUndo first, so later changes can be undone.
  /// </summary>
  static public ICAMObject GetCAMObject(bool bToModify)
  {
   IView view = SystemInstances.Engine.Frame.ActiveView;
   if (view is CAMEditor)
   {
    CAMEditor editor = (CAMEditor)view as CAMEditor;
    if (bToModify)
     editor.SaveCAMForUndo(editor.GetCAMObject(false));
    return editor.GetCAMObject(bToModify);
   }
   return null;
  }

  /// <summary>
  /// Numbers are written as IEC text (DInt, UDInt, LReal) and not as binary, so the cam file holds
  /// only ASCII.
  /// </summary>
  private void WriteSignedInteger(int i, ref BinaryWriter bw)
  {
   IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal);
   WriteString(conv.GetInteger(i, TypeClass.DInt), ref bw);
  }

  private void WriteUnsignedLong(ulong ul, ref BinaryWriter bw)
  {
   IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal);
   WriteString(conv.GetInteger(ul, TypeClass.UDInt), ref bw);
  }

  private void WriteDouble(double d, ref BinaryWriter bw)
  {
   IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal);
   WriteString(conv.GetReal(d, TypeClass.LReal), ref bw);
  }

  /// <summary>
  /// Every field is exactly 20 bytes: longer text is cut to its first 20 bytes and shorter text is
  /// padded with zero bytes. This keeps ReadString's fixed 20-byte reads aligned.
  /// </summary>
  private void WriteString(string s, ref BinaryWriter bw)
  {
   ASCIIEncoding encoder = new ASCIIEncoding();
   byte[] bytes = encoder.GetBytes(s);
   bw.Write(bytes, 0, Math.Min(bytes.Length, 20));
   byte[] rest = new byte[20 - Math.Min(bytes.Length, 20)];
   for (int i=0; i < rest.Length; i++)
    rest[i] = 0;
   bw.Write(rest, 0, rest.Length);
  }

  /// <summary>
  /// Decodes all 20 bytes, padding included, and the result goes to the converters as it is.
  /// </summary>
  private string ReadString(ref BinaryReader br)
  {
   ASCIIEncoding encoder = new ASCIIEncoding();
   byte[] bytes = br.ReadBytes(20);
   return encoder.GetString(bytes);
  }

  private int ReadSignedInteger(ref BinaryReader br)
  {
   IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
   object val = null;
   TypeClass tc = default(TypeClass);
   conv.GetInteger(ReadString(ref br), ref val, ref tc);
   return Convert.ToInt32(val);
  }

  private ulong ReadUnsignedLong(ref BinaryReader br)
  {
   IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
   object val = null;
   TypeClass tc = default(TypeClass);
   conv.GetInteger(ReadString(ref br), ref val, ref tc);
   return Convert.ToUInt64(val);
  }

  /// <summary>
  /// Text without '.' goes to double.Parse, and other text goes through the IEC real converter.
  /// </summary>
  private double ReadDouble(ref BinaryReader br)
  {
   IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
   object val = null;
   TypeClass tc = default(TypeClass);
   string s = ReadString(ref br);
   if (s.IndexOf('.') == -1)
    return double.Parse(s);
   conv.GetReal(s, ref val, ref tc);
   return Convert.ToDouble(val);
  }
 }
}
