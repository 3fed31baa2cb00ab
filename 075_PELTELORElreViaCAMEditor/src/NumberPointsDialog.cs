/*
 * Dialog for picking a point count with a NumericUpDown. The Min and Max setters widen the
 * opposite bound first so the minimum never exceeds the maximum, and callers set Value after both
 * bounds.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.CAMEditor
{
 public partial class NumberPointsDialog : Form
 {
  public NumberPointsDialog()
  {
   InitializeComponent();
  }

  public int Min
  {
   set
   {
    nudValue.Maximum = Math.Max(nudValue.Maximum, (decimal)value);
    nudValue.Minimum = (decimal)value;
   }
  }

  public int Max
  {
   set
   {
    nudValue.Minimum = Math.Min(nudValue.Minimum, (decimal)value);
    nudValue.Maximum = (decimal)value;
   }
  }

  public int Value
  {
   get { return (int)nudValue.Value; }
   set { nudValue.Value = (decimal)value; }
  }
 }
}
