/*
 * Converts UIEdgeInsets to and from "MinX=left,MinY=top,MaxX=right,MaxY=bottom".
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MonoTouch.UIKit;

namespace MonoTouch.Design.Server
{
	public class UIEdgeInsetsConverter : BaseUIKitTypeConverter
	{
		public UIEdgeInsetsConverter()
		{
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var s = value.ToString();
			try
			{
				// Splitting on both separators yields label and value pairs, so the values sit at
				// indices 1, 3, 5 and 7 and the labels are ignored. Too few pieces, or any other
				// exception, yields zero insets.
				var split = s.Split(new char[] {',', '='});
				
				return new UIEdgeInsets {
					Left = split[1].ToDesignerFloat(),
					Top = split[3].ToDesignerFloat(),
					Right = split[5].ToDesignerFloat(),
					Bottom = split[7].ToDesignerFloat()
				};
			}
			catch
			{
				return new UIEdgeInsets ();
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var edges = (UIEdgeInsets)value;
			return String.Format("MinX={0},MinY={1},MaxX={2},MaxY={3}", edges.Left.ToDesignerString(), edges.Top.ToDesignerString(), edges.Right.ToDesignerString(), edges.Bottom.ToDesignerString());
		}
	}
}
