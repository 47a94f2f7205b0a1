/*
 * Holds one control state's button appearance so it can be captured from a UIButton and replayed
 * onto one. FromButton reads the title, colors and images for a state, and ApplyTo writes back
 * each property that is not null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace MonoTouch.Design {
	public class State {
		public UIControlState ControlState { get; set; }
		public NSAttributedString AttributedTitle { get; set; }
		public string Title { get; set; }
		public UIColor TitleColor { get; set; }
		public UIColor TitleShadowColor { get; set; }
		public UIImage Image { get; set; }
		public UIImage BackgroundImage { get; set; }
		
		public State ()
		{
		}
		
		public void ApplyTo (UIButton btn)
		{
			// Null properties are skipped, leaving the button's current value for that state in
			// place.
			if (AttributedTitle != null)
				btn.SetAttributedTitle (AttributedTitle, ControlState);
			if (Title != null)
				btn.SetTitle (Title, ControlState);
			if (TitleColor != null)
				btn.SetTitleColor (TitleColor, ControlState);
			if (TitleShadowColor != null)
				btn.SetTitleShadowColor (TitleShadowColor, ControlState);
			if (Image != null)
				btn.SetImage (Image, ControlState);
			if (BackgroundImage != null)
				btn.SetBackgroundImage (BackgroundImage, ControlState);
		}
		
		public static readonly UIControlState[] ButtonStates = { UIControlState.Normal, UIControlState.Highlighted, UIControlState.Selected, UIControlState.Disabled };
		
		public static State FromButton (UIButton btn, UIControlState state)
		{
			var ret = new State ();
			ret.ControlState = state;
			// AttributedTitle is not read here and stays null, so applying a captured State sets
			// no attributed title.
			ret.Title = btn.Title (state);
			ret.TitleColor = btn.TitleColor (state);
			ret.TitleShadowColor = btn.TitleShadowColor (state);
			ret.Image = btn.ImageForState (state);
			ret.BackgroundImage = btn.BackgroundImageForState (state);
			return ret;
		}
		
		public static IEnumerable<State> FromButton (UIButton btn)
		{
			// The query is lazy. Each enumeration reads the button again, producing one State per
			// entry of ButtonStates.
			return ButtonStates.Select (state => FromButton (btn, state));
		}
	}
}
