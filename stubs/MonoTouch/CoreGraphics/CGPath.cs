// Stands in for the iOS toolkit: paths made of straight line figures.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.CoreGraphics
{
	public class CGPath : INativeObject, IDisposable
	{
		internal readonly List<List<PointF>> Figures = new List<List<PointF>> ();
		internal readonly List<bool> Closed = new List<bool> ();

		public void AddLines (PointF[] points)
		{
			Figures.Add (new List<PointF> (points));
			Closed.Add (false);
		}

		public void CloseSubpath ()
		{
			if (Closed.Count > 0)
				Closed [Closed.Count - 1] = true;
		}

		internal void MoveTo (PointF p)
		{
			AddLines (new [] { p });
		}

		internal void LineTo (PointF p)
		{
			if (Figures.Count == 0)
				MoveTo (p);
			else
				Figures [Figures.Count - 1].Add (p);
		}

		internal void AddPath (CGPath other)
		{
			for (int i = 0; i < other.Figures.Count; i++) {
				Figures.Add (new List<PointF> (other.Figures [i]));
				Closed.Add (other.Closed [i]);
			}
		}

		public IntPtr Handle {
			get { return IntPtr.Zero; }
		}

		public void Dispose ()
		{
		}
	}
}
