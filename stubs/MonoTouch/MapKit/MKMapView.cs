// Stands in for the iOS toolkit: the map view (no map is drawn).
using System;
using MonoTouch.UIKit;

namespace MonoTouch.MapKit
{
	public class MKMapView : UIView
	{
		public MKMapView () { }
		public MKMapView (IntPtr handle) : base (handle) { }
	}
}
