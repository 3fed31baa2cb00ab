using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Wraps color, color, angle, center x, center y, gradient type, use two colors,
	/// brightness and brightness color into GradientView
	/// </summary>
	public class GradientColourPropertyWrapper  : IPropertyViewObjectWrapper
	{
		private ArrayList _objectList=null;
		private  GradientView _gradient=null;
		private IVisualizationStyle _style;
		private object[][] _namedColors;

		/// <summary>
		/// Create a GradientColourPropertyWrapper
		/// </summary>
		/// <param name="objectList">arraylist of count 9</param>
		/// <param name="namedColors">the named colors</param>
		/// <param name="style">the style object</param>
		public GradientColourPropertyWrapper(ArrayList objectList, object[][] namedColors, IVisualizationStyle style)
		{
			try
			{
				System.Diagnostics.Debug.Assert(objectList.Count == 9);
				_objectList = objectList;
				_namedColors = namedColors;
				_style = style;
				this._gradient=(GradientView)this.ConvertToStandardObject(this._objectList);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// DefColor is kept when the entry is null or the uint 0, so transparent black (0) cannot
		/// be held as an explicit color.
		/// </summary>
		private ColorOrNamedColor ColorToStandardObject(object colObject, ColorOrNamedColor DefColor)
		{
			ColorOrNamedColor colorToBe = DefColor;

			//if neither style nor named colors are given, it only has colors
			if (_style == null && this._namedColors == null)
			{
				uint uColor =0;
				if(colObject!=null && colObject is uint)
				{
					uColor = (uint)colObject;
				}
				if(uColor!=0)
				{
					colorToBe.Color = Color.FromArgb((int)uColor);
				}
			}
			else if (colObject != null)
			{
				//if we have  style or namedcolors check the style for the color
				//if there is a named color, get the color
				uint uColor =0;
				if (colObject is uint)
				{
					uColor = (uint)colObject;
					if(uColor!=0)
					{
						colorToBe.Color = Color.FromArgb((int)uColor);
					}
					
				}
				else
				{
					// Every non-uint entry is cast to INamedStyleColor, and any other type throws
					// InvalidCastException.
					colorToBe.NamedColor = NamedColorPropertyWrapper.GetNamedColor((INamedStyleColor)colObject, _style);
				}
			}
			return colorToBe;
		}


		/// <summary>
		/// Convert a ArrayListObject to a standard object
		/// </summary>
		/// <param name="arrayObject">Object to convert</param>
		/// <returns>The standard dotnet object</returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			object color1 = null;
			object color2 = null;
			object angle = null;
			object x = null;
			object y = null;
			object gradientType = null;
			object gradientUseTwoColors = null;
			object brightness = null;
			object brightnessColor = null;

			// Any other count leaves all nine fields null, giving black to white, angle 0, center
			// (0,0), type 0, use-two-colors 0, brightness 0 and a black brightness color.
			if(arrayObject.Count == 9)
			{
				color1 = arrayObject[0];
				color2 = arrayObject[1];
				angle = arrayObject[2];
				x = arrayObject[3];
				y = arrayObject[4];
				gradientType = arrayObject[5];
				gradientUseTwoColors = arrayObject[6];
				brightness = arrayObject[7];
				brightnessColor = arrayObject[8];
			}

			ColorOrNamedColor col1tmp = new ColorOrNamedColor(Color.Black);
			col1tmp = ColorToStandardObject(color1, col1tmp);
			ColorOrNamedColor col2tmp = new ColorOrNamedColor(Color.White);
			col2tmp = ColorToStandardObject(color2, col2tmp);


			int  nAngle = 0;
			if (angle != null )
			{
				// Entries may be Int16 or int; other numeric types such as long are ignored and
				// leave 0.
				if (angle is Int16)
				{
					nAngle = (Int16)angle;
				}

				if (angle is int)
				{
					nAngle = (int)angle;
				}
			}

			Point nCenter = new Point();

			// Y is read only when X is non-null, so with X null the center stays at (0,0) whatever
			// Y holds.
			if (x != null)
			{
				if (x is Int16)
				{
					nCenter.X = (Int16)x;
				}
				if (x is int)
				{
					nCenter.X = (int)x;
				}
				if (y != null && y is Int16)
				{
					nCenter.Y = (Int16)y;
				}
				if (y is int)
				{
					nCenter.Y = (int)y;
				}
			}

			int tGradientType = 0;
			if (gradientType != null)
			{
				if (gradientType is Int16)
				{
					tGradientType = (Int16)gradientType;
				}
				if (gradientType is int)
				{
					tGradientType = (int)gradientType;
				}

				// Only 0, 1 and 2 are accepted before the cast to GradientLookType; for example, 5
				// becomes 0.
				if (tGradientType != 0 && tGradientType != 1 && tGradientType != 2)
				{
					tGradientType = 0;
				}
			}

			int tGradientUseTwoColors=0;
			if (gradientUseTwoColors != null)
			{
				if (gradientUseTwoColors is Int16)
				{
					tGradientUseTwoColors = (Int16)gradientUseTwoColors;
				}
				if (gradientUseTwoColors is int)
				{
					tGradientUseTwoColors = (int)gradientUseTwoColors;
				}
				// The flag must be 0 or 1; for example, 2 becomes 0.
				if (tGradientUseTwoColors != 1 && tGradientUseTwoColors != 0)
				{
					tGradientUseTwoColors = 0;
				}
			}

			// Brightness is taken as stored, with no range check.
			int tbrightness = 0;
			if (brightness != null)
			{
				if (brightness is short)
				{
					tbrightness = (short)brightness;
				}
				if (brightness is int)
				{
					tbrightness = (int)brightness;
				}
			}


			ColorOrNamedColor brightnessColorTmp = new ColorOrNamedColor(Color.Black);
			brightnessColorTmp = ColorToStandardObject(brightnessColor, brightnessColorTmp);

			GradientView grad = new GradientView(col1tmp ,col2tmp , 
				nAngle, 
				nCenter, 
				(GradientLookType)tGradientType,
				tGradientUseTwoColors, 
				tbrightness,
				brightnessColorTmp, this._namedColors); 


			return grad; 
		}
    
		/// <summary>
		/// Convert a standard object to a ArrayListObject
		/// </summary>
		/// <param name="standardObject">Object to convert</param>
		/// <returns>The wrapped ArrayListObject</returns>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			return ConvertToArrayObjectS(standardObject);
		}

		/// <summary>
		/// Convert a standard object to a ArrayListObject
		/// </summary>
		/// <param name="standardObject">Object to convert</param>
		/// <returns>The wrapped ArrayListObject</returns>
		public static ArrayList ConvertToArrayObjectS(object standardObject)
		{
			if (standardObject == null)
			{
				throw new ArgumentNullException("standardObject");
			}

			GradientView grad = (GradientView)standardObject;
			ArrayList al = new ArrayList();

			// check if the color is from a named color and create a list with a named style color in it
			if (grad.Color_1.Color.HasValue
				&& (object[])grad.Color_1.NamedColor == null)
			{
				Color colColor = Utilities.GetColorOrNamedColor(grad.Color_1);
				int nColor = colColor.ToArgb();
				al.Add((uint)nColor);
			}
			else if((object[])grad.Color_1.NamedColor != null)
			{
				Debug.Assert(NamedColorHelper.IsNamedColor(grad.Color_1.NamedColor), 
					"NamedColorHelper.IsNamedColor(standardObject)");
				
				object[] oInfo = (object[])grad.Color_1.NamedColor;
				object objectColor = new object();
				objectColor = new NamedStyleColor
					(NamedColorHelper.GetColor(oInfo), NamedColorHelper.GetCanonicalName(oInfo));

				al.Add(objectColor);
			}
			
			// check if the color is from a named color and create a list with a named style color in it
			if (grad.Color_2.Color.HasValue
				&& (object[])grad.Color_2.NamedColor == null)
			{
					Color colColor = Utilities.GetColorOrNamedColor(grad.Color_2);
					int nColor = colColor.ToArgb();
					al.Add((uint)nColor);
			}
			else if ((object[])grad.Color_2.NamedColor != null)
			{
				Debug.Assert(NamedColorHelper.IsNamedColor(grad.Color_2.NamedColor), 
					"NamedColorHelper.IsNamedColor(standardObject)");

				object[] oInfo = (object[])grad.Color_2.NamedColor;
				object objectColor = new object();
				objectColor = new NamedStyleColor
					(NamedColorHelper.GetColor(oInfo), NamedColorHelper.GetCanonicalName(oInfo));

				al.Add(objectColor);

			}

			// Numbers are written as int; the reader accepts both Int16 and int.
			int angle = grad.Angle;
			al.Add(angle);
			int x = grad.Center.X;
			al.Add(x);
			int y = grad.Center.Y;
			al.Add(y);
			int gradientType = (int)grad.GradientType;
			al.Add(gradientType);
			int gradientUseTwoColors=grad.UseTwoColors;
			al.Add(gradientUseTwoColors);
			int brightness = grad.Brightness;
			al.Add(brightness);
			// The brightness color is written as a plain color value or as a named style color.
			if (grad.Color_Brightness.Color.HasValue)
			{
				int brightnessColor = Utilities.GetColorOrNamedColor(grad.Color_Brightness).ToArgb();
				al.Add((uint)brightnessColor); 
			}
			else if ((object[])grad.Color_Brightness.NamedColor != null)
			{
				object[] oInfo = (object[])grad.Color_Brightness.NamedColor;
				al.Add(new NamedStyleColor
					(NamedColorHelper.GetColor(oInfo), NamedColorHelper.GetCanonicalName(oInfo)));
			}
			return al;
		}


		/// <summary>
		/// ArrayListObject
		/// </summary>
		public ArrayList ArrayListObject
		{
			set
			{
				this._objectList=value;
				System.Diagnostics.Debug.Assert(this._objectList.Count==9);
				this._gradient=(GradientView)this.ConvertToStandardObject(this._objectList);
			}
			get
			{
				return this._objectList;
			}
		}
    
		/// <summary>
		/// Standardobject
		/// </summary>
		public object StandardObject
		{
			set
			{
				this._gradient=(GradientView)value;
				this._objectList=this.ConvertToArrayObject(this._gradient);
			}
			get
			{
				return this._gradient;
			}
		}
	}
}
