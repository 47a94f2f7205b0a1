/*
 * Turns designer model objects into PNG snapshots. Preflight walks a model tree, calls
 * AwakeFromNib on custom classes and test-draws each view offscreen, so a failure is stored on its
 * model through SetError and a view that fails to draw is swapped for an error placeholder.
 * ApplyMetrics wraps the model's object in navigation, toolbar and tab bar controllers as the
 * simulated metrics ask, sizes the model, the window and any scene, and installs the result as the
 * window's root controller. Render then draws either the whole window or the single view into a
 * bitmap and stores the PNG bytes on the visual. RenderAsPad picks between the pad and phone
 * sizes.
 */
using System;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using MonoTouch.CoreAnimation;
using MonoTouch.CoreGraphics;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace MonoTouch.Design
{
	/// <summary>
	/// A static visual object renderer
	/// </summary>
	public class Renderer
	{
		/// <summary>
		/// A value set here overrides the device. Setting it to null falls back to the current
		/// device idiom, so the getter never actually returns null, which lets callers use .Value.
		/// </summary>
		public static bool? RenderAsPad
		{
			get
			{
				return (renderAsPad ?? (UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad));
			}
			set
			{
				renderAsPad = value;
			}
		}
		
		static bool? renderAsPad;
		
		public Renderer ()
		{
		}

		/// <summary>
		/// Sets up the visual object tree for rendering and sets the model object's SetError method on any thrown exceptions
		/// </summary>
		public static void Preflight (ProxiedViewController vc)
		{
			// The controller is awakened before its view tree, and its view is preflighted only
			// when one exists.
			AwakenObject (vc);
			
			if (vc.View != null)
				Preflight (vc.View);
		}
		
		/// <summary>
		/// Subviews are preflighted depth first, before the view itself is test-drawn, so each
		/// child is awakened and laid out before its parent draws.
		/// </summary>
		public static void Preflight (ProxiedView view)
		{
			AwakenObject (view);
			
			foreach (var subview in view.Subviews)
				Preflight (subview);
			// The base overload runs with awaken false because AwakenObject already ran on this
			// view above.
			Preflight (view, false);
		}
		
		/// <summary>
		/// Loads a UIView
		/// </summary>
		public static void Preflight (ProxiedUiKitObject visual, bool awaken = true)
		{
			if (awaken)
				AwakenObject (visual);
			
			// Models whose object is not a UIView, such as items or controllers, stop here after
			// being awakened.
			var view = visual.ProxiedObject as UIView;
			if (view == null) {
				// Nothing can be done
				return;
			}
			
			// Image views without an image get a placeholder image to render
			var iv = view as UIImageView;
			// DesignerImageView instances are left alone. The placeholder image is sized to the
			// image view's frame.
			if (iv != null && !(iv is DesignerImageView) && iv.Image == null)
				iv.Image = global::MonoTouch.Design.Server.ImageResourceManager.DrawPlaceholder (iv.Frame.Size);
			
			try {
				view.LayoutIfNeeded ();
				view.LayoutSubviews ();
				// This is a throwaway context at scale 1. It exists only so that view.Draw runs
				// and any exception from a custom Draw override surfaces here.
				UIGraphics.BeginImageContextWithOptions (view.Frame.Size, false, 1);
				try {
					view.Draw (view.Bounds);
				} catch (Exception ex) {
					visual.SetError (ex);
					// After a draw failure, the model's ProxiedObject points at an error
					// placeholder that takes the failed view's place, and the placeholder receives
					// the original view and its type.
					visual.ProxiedObject = view.ReplaceWith (new PlaceholderView (visual.DisplayClassName, PlaceholderStyle.Error | PlaceholderStyle.CenterView, view.GetType(), view));
				} finally {
					// The context is popped even when Draw throws, so the UIGraphics context stack
					// stays balanced.
					UIGraphics.EndImageContext ();
				}
			} catch (Exception ex) {
				// This outer catch records failures from LayoutIfNeeded, LayoutSubviews or
				// starting the context. Those failures do not swap in a placeholder.
				visual.SetError (ex);
			}
		}
		
		static void AwakenObject (ProxiedUiKitObject model)
		{
			// Only models with a custom class are awakened, and only when their object is an
			// NSObject.
			if (model == null || string.IsNullOrEmpty (model.CustomClass))
				return;
			
			var nsobj = model.ProxiedObject as NSObject;
			if (nsobj == null)
				return;
			
			try {
				// A delegate bound to the virtual AwakeFromNib reports the override that would
				// actually run. It is called only when that override is declared by the object's
				// own runtime type, so a base implementation or an override inherited from a base
				// class is skipped.
				if (new Action (nsobj.AwakeFromNib).Method.DeclaringType == nsobj.GetType())
					nsobj.AwakeFromNib ();
			} catch (Exception ex) {
				// An awaken failure is wrapped in ProxiedException before it is stored. Preflight
				// still continues with layout and drawing afterwards.
				model.SetError (new ProxiedException (ex));
			}
		}
		
		/// <summary>
		/// Renders a visual object into its rendered image
		/// </summary>
		/// <param name="metrics"></param>
		/// <param name="window"></param>
		/// <param name="visual"></param>
		/// <param name="obj"></param>
		public static void Render (SimulatedMetricsContainer metrics, UIWindow window, VisualObject visual, object obj)
		{
			// ctx stays null unless obj is a UIViewController or a UIView. In that case nothing is
			// rendered and RenderedImage is left unchanged.
			CGContext ctx = null;
			Exception returnedError = null;
			
			
			var vcModel = visual as ProxiedViewController;
			var vcRenderable = obj as UIViewController;
			// A controller is captured through the whole window, so the bars added by ApplyMetrics
			// appear. The context is window-sized and the status bar window is drawn on top of it.
			if (vcRenderable != null) {
				UIGraphics.BeginImageContextWithOptions (window.Frame.Size, false, 1);
				ctx = UIGraphics.GetCurrentContext ();
				// A failed render is only logged here. Its exception is kept in returnedError and
				// applied to the model after the image is captured.
				if (!TryRender (window, ctx, ref returnedError)) {
					LoggingService.LogWarning ("TryRender failed on {0}", window);
				}
				
				// Hide the status clock view; otherwise there's a nasty exception because AppKit doesn't think the StatusClockView
				// subview should be drawn, but CALayer gets all indignant when asked to draw a hidden sublayer.
				UIApplication.SharedApplication.TryHideStatusClockView ();
				
				var statusWindow = UIApplication.SharedApplication.GetStatusBarWindow ();
				// The status bar window is moved to the window's frame so it lines up in the same
				// image. It is drawn only when the metrics ask for a status bar.
				if (statusWindow != null && metrics.StatusBar != null) {
					statusWindow.Frame = window.Frame;
					statusWindow.Layer.RenderInContext (ctx);
				}
			}
			
			var uiview = obj as UIView;
			if (uiview != null) {
				// A view is captured alone, in a context the size of its own frame.
				UIGraphics.BeginImageContextWithOptions(uiview.Frame.Size, false, 1);
				ctx = UIGraphics.GetCurrentContext();
				if (ctx != null)
					TryRender(uiview, ctx, ref returnedError);
			}
			
			if (ctx == null)
				return;

			NSData png = null;
			// The image must be taken before EndImageContext pops the context. The context is
			// ended even when no image comes back.
			using (var img = UIGraphics.GetImageFromCurrentImageContext()) {
				UIGraphics.EndImageContext();
				if (img != null)
					png = img.AsPNG();
			}
			
			if (png == null)
				return;
			
			try {
				// The PNG bytes are copied out of the native NSData buffer into a managed array
				// before the NSData is disposed.
				var arr = new byte[png.Length];
				Marshal.Copy(png.Bytes, arr, 0, (int)png.Length);
				visual.RenderedImage = arr;
				
				// An error recorded earlier, for example by Preflight, is kept. A render error is
				// stored only when the model has none yet.
				if (visual.Error == null && returnedError != null)
					visual.SetError(returnedError);
			} finally {
				png.Dispose();
			}
		}
		
		static bool TryRender (UIView view, CGContext ctx, ref Exception error)
		{
			// On iOS 7 and later the view hierarchy draws itself into the current context, and ctx
			// is not used. Earlier systems go through the layer instead.
			if (ServerParser.AtLeastiOS7) {
				try {
					view.DrawViewHierarchy (view.Bounds, true);
					return true;
				} catch (Exception ex) {
					error = ex;
					return false;
				}
			} else {
				bool alphaHidden = false;
				// A fully transparent view would render blank, so alpha is forced to 1 for the
				// render and set back to 0 afterwards.
				if (view.Alpha == 0) {
					alphaHidden = true;
					view.Alpha = 1;
				}
				var ret = TryRender (view.Layer, ctx, ref error);
				if (alphaHidden)
					view.Alpha = 0;
				return ret;
			}
		}
		
		/// <summary>
		/// Returns false instead of throwing, and hands the exception back through error.
		/// </summary>
		static bool TryRender (CALayer layer, CGContext ctx, ref Exception error)
		{
			try {
				layer.RenderInContext(ctx);
				return true;
			} catch (Exception ex) {
				error = ex;
				return false;
			}
		}
		
		public static void ApplyMetrics (SimulatedMetricsContainer metrics, UIWindow window, ProxiedUiKitObject model, object obj)
		{
			// obj is not used; all the work is driven by model.ProxiedObject.
			Preprocess (model, metrics, window);
		}
		
		/// <summary>
		/// Builds a controller chain outward from master: an optional navigation controller, then
		/// an optional tab bar controller. destination always holds the outermost controller, and
		/// that is what gets embedded in the window.
		/// </summary>
		static void Preprocess (ProxiedUiKitObject model, SimulatedMetricsContainer metrics, UIWindow window)
		{
			var vcModel = model as ProxiedViewController;
			var master = model.ProxiedObject as UIViewController;
			
			// To treat view controllers as if they were views, we need to automatically
			// create a view controller wrapper, regardless of whether metrics are set.
			if (master == null) {
				// A bare view gets a plain controller as wrapper. Its frame is captured first and
				// set back after the assignment, so the view keeps its designed size.
				master = new UIViewController ();
				var view = model.ProxiedObject as UIView;
				if (view != null) {
					var frame = view.Frame;
					master.View = view;
					view.Frame = frame;
				}
			}
			var destination = master;
			
			// Status bar
			if (metrics.StatusBar == null) {
				if (!UIApplication.SharedApplication.StatusBarHidden)
					UIApplication.SharedApplication.StatusBarHidden = true;
			} else {
				if (UIApplication.SharedApplication.StatusBarHidden)
					UIApplication.SharedApplication.StatusBarHidden = false;
				
				// A missing style falls back to the Default name before the XML value is parsed
				// into the enum.
				var style = (metrics.StatusBar.StatusBarStyle ?? UIStatusBarStyle.Default.ToString ()).XmlToEnum<UIStatusBarStyle> ();
				if (UIApplication.SharedApplication.StatusBarStyle != style)
					UIApplication.SharedApplication.StatusBarStyle = style;
			}
			
			// Navigation and tool bars
			UINavigationController nav = null;
			// A navigation controller is needed for a set top bar or for a toolbar bottom bar. An
			// existing one on master is reused.
			if ((metrics.TopBarSet && metrics.TopBar != null) || metrics.BottomBar is SimulatedToolbarMetrics) {
				if (master is UINavigationController)
					nav = (UINavigationController) master;
				else {
					if (metrics.TopBar == null || metrics.TopBar.ParentNavigationItem == null) {
						nav = new UINavigationController (destination);
					} else {
						// When the top bar has a parent navigation item, a placeholder root
						// controller copies that item's title and back button, and master is
						// pushed on top of it, so the bar shows a back button as if master were
						// one level deep.
						var rootController = new UIViewController { View = new PlaceholderView ("Root", PlaceholderStyle.Default, null, null) };
						var rootItem = rootController.NavigationItem;
						var parentItem = metrics.TopBar.ParentNavigationItem.ProxiedObject as UINavigationItem;
						if (parentItem.Title != null) rootItem.Title = parentItem.Title;
						if (parentItem.BackBarButtonItem != null) rootItem.BackBarButtonItem = parentItem.BackBarButtonItem;
						nav = new UINavigationController (rootController);
						nav.PushViewController (master, false);
					}
				}
				destination = nav;
			}
			
			if (nav != null) {
				// Tint color
				// http://stackoverflow.com/questions/2194538/uiview-setting-tintcolor-on-uinavigationbar
				var sb = model.Storyboard as Storyboard;
				if (sb != null) {
					var tintcolor = (UIColor) sb.GlobalTintColor;
					// The storyboard's global tint is applied to the bars only before iOS 7.
					if (tintcolor != null && !ServerParser.AtLeastiOS7) {
						if (nav.NavigationBar != null)
							nav.NavigationBar.TintColor = tintcolor;
						if (nav.Toolbar != null)
							nav.Toolbar.TintColor = tintcolor;
					}
				}
			}
			
			// A navigation controller created only for a toolbar has its navigation bar hidden. In
			// the else branch nav is never null, because the top bar condition at 311 already
			// held.
			if (!metrics.TopBarSet || metrics.TopBar == null) {
				if (nav != null)
					nav.NavigationBarHidden = true;
			} else {
				nav.NavigationBar.BarStyle = string.IsNullOrEmpty (metrics.TopBar.BarStyle) ? UIBarStyle.Default : metrics.TopBar.BarStyle.XmlToEnum<UIBarStyle> ();
				nav.NavigationBar.Translucent = metrics.TopBar.IsTranslucent (ServerParser.AtLeastiOS7);
				if (ServerParser.AtLeastiOS7) {
					// BarTintColor and TitleTextAttributes may hold either a ready UIKit object or
					// an unparsed XElement. An XElement is parsed through TypeParser, and a value
					// of any other type is ignored.
					if (metrics.TopBar.BarTintColor != null) {
						var barTintColor = metrics.TopBar.BarTintColor as UIColor;
						if (barTintColor == null) {
							var barTintColorElement = metrics.TopBar.BarTintColor as XElement;
							barTintColor = barTintColorElement != null ? TypeParser.ParseColor (barTintColorElement) : null;
						}
						if (barTintColor != null)
							nav.NavigationBar.BarTintColor = barTintColor;
					}
					if (metrics.TopBar.TitleTextAttributes != null) {
						var titleTextAttributes = metrics.TopBar.TitleTextAttributes as UITextAttributes;
						if (titleTextAttributes == null) {
							var titleTextAttributesElement = metrics.TopBar.TitleTextAttributes as XElement;
							titleTextAttributes = titleTextAttributesElement != null ? TypeParser.ParseTextAttributes (titleTextAttributesElement) : null;
						}
						if (titleTextAttributes != null)
							nav.NavigationBar.SetTitleTextAttributes (titleTextAttributes);
					}
				}
				
				if (metrics.TopBar.Prompted)
					master.NavigationItem.Prompt = "  ";			// Enough to take up a line
				
				// This early bar frame is read by SetDesiredFrame to size freeform views. It is
				// replaced with the final frame once the controller is embedded.
				if (vcModel != null)
					vcModel.TopBarFrame = nav.NavigationBar.Frame;
			}
			
			// A tab bar metric wraps destination, possibly the navigation controller, in a new tab
			// bar controller unless master already is one. master's TabBarItem is copied onto the
			// wrapped controller so the tab shows it.
			if (metrics.BottomBar is SimulatedTabBarMetrics) {
				var tbc = master as UITabBarController;
				if (tbc == null) {
					tbc = new UITabBarController ();
					tbc.AddChildViewController (destination);
					destination.TabBarItem = master.TabBarItem;
					destination = tbc;
				}
				if (ServerParser.AtLeastiOS7)
					tbc.TabBar.Translucent = metrics.BottomBar.IsTranslucent;
				if (vcModel != null)
					vcModel.BottomBarFrame = tbc.TabBar.Frame;
			} else if (metrics.BottomBar is SimulatedToolbarMetrics) {
				// In the toolbar case nav is always set, because the condition at 311 included
				// this case.
				nav.SetToolbarHidden (false, false);
				nav.Toolbar.BarStyle = ((SimulatedToolbarMetrics)metrics.BottomBar).BarStyle.XmlToEnum<UIBarStyle> ();
				if (ServerParser.AtLeastiOS7)
					nav.Toolbar.Translucent = ((SimulatedToolbarMetrics)metrics.BottomBar).IsTranslucent;
				if (vcModel != null)
					vcModel.BottomBarFrame = nav.Toolbar.Frame;
			}
			
			// Size, depends on the visible bars
			SetDesiredFrame (model, metrics, window);
			
			// Embed and set
			EmbedViewController (model, destination, window);
			
			// Incorrect frames, need to reflect bars + rendered status bar height
			if (nav != null) {
				// After embedding, the navigation bar frame is read again. Before iOS 7 it is
				// shifted down by the status bar height, so a bar at y 0 with a 20-high status bar
				// is reported at y 20.
				var frame = nav.NavigationBar.Frame;
				if (!ServerParser.AtLeastiOS7)
					frame.Offset (0, UIApplication.SharedApplication.StatusBarFrame.Height);
				if (vcModel != null) {
					vcModel.TopBarFrame = frame;
					if (vcModel.NavigationItem != null)
						vcModel.NavigationItem.Frame = vcModel.TopBarFrame;
				}
			}
			
			return;
		}
		
		/// <summary>
		/// Picks the rendered size from the destination metrics, then applies orientation. The full
		/// size goes to the window and to a parent scene, while the model's own frame is trimmed by
		/// the status bar on systems before iOS 7.
		/// </summary>
		static void SetDesiredFrame (ProxiedUiKitObject model, SimulatedMetricsContainer metrics, UIWindow window)
		{
			var full = new RectangleF (0, 0, 320, 480);
			var iphone5 = new RectangleF (0, 0, 320, 568);
			var ipad = new RectangleF (0, 0, 768, 1024);
			var status = UIApplication.SharedApplication.StatusBarFrame;
			var bottomBarFrame = model is ProxiedViewController ? ((ProxiedViewController)model).BottomBarFrame : RectangleF.Empty;
			var topBarFrame = model is ProxiedViewController ? ((ProxiedViewController)model).TopBarFrame : RectangleF.Empty;
			var controller = model.ProxiedObject as UIViewController;
			// The top bar counts as translucent for sizing only on iOS 7 or later, and only when
			// the controller extends its layout under the top edge.
			var topBarIsTranslucent = metrics.TopBar != null && metrics.TopBar.IsTranslucent (ServerParser.AtLeastiOS7 && controller != null && controller.EdgesForExtendedLayout.HasFlag (UIRectEdge.Top));
			var bottomBarIsTranslucent = metrics.BottomBar != null && metrics.BottomBar.IsTranslucent;
			
			var rendered = RenderAsPad.Value ? ipad : full;
			if (model.ProxiedObject is UIView)
				rendered = ((UIView)model.ProxiedObject).Frame;		// Size to the view instead
			
			// For a screen destination, the pad size wins. Otherwise an empty Type gives the
			// 320x480 size and any other Type gives 320x568.
			if (metrics.Destination is SimulatedScreenMetrics) {
				if (RenderAsPad.Value) {
					rendered = ipad;
				} else {
					var info = (SimulatedScreenMetrics)metrics.Destination;
					if (string.IsNullOrEmpty (info.Type))
						rendered = full;
					else
						rendered = iphone5;
				}
			} else if (metrics.Destination is SimulatedFreeformSizeMetrics) {
				// For a freeform destination, an explicit size is used as given. Otherwise the
				// view's frame is grown to make room for the opaque bars.
				var info = (SimulatedFreeformSizeMetrics)metrics.Destination;
				var view = model is ProxiedViewController ? ((ProxiedViewController)model).View : model as ProxiedView;
				// Squish status bar if necessary
				if (!info.Size.IsEmpty)
					rendered = new RectangleF (PointF.Empty, info.Size);
				else if (view != null) {
					rendered = ((UIView)view.ProxiedObject).Frame;
					float offset = 0;
					// Example on iOS 7: a 460-high view at y 0, an opaque 44-high top bar and a
					// 20-high status bar give an offset of 64, so Y becomes -64. An opaque 49-high
					// bottom bar then raises the offset to 113, and Height becomes 573.
					if (!ServerParser.AtLeastiOS7 || (metrics.TopBarSet && metrics.TopBar != null && !topBarIsTranslucent))
						offset += status.Height;
					if (!topBarIsTranslucent)
						offset += topBarFrame.Height;
					rendered.Y -= offset;
					if (!ServerParser.AtLeastiOS7)
						offset += bottomBarFrame.Height;
					else {
						if (!bottomBarIsTranslucent)
							offset += bottomBarFrame.Height;
					}
					rendered.Height += offset;
				}
			} else if (metrics.Destination is SimulatedSplitViewDetailSizeMetrics) {
				rendered = ipad;
			} else if (metrics.Destination is SimulatedSplitViewMasterSizeMetrics) {
				rendered = new RectangleF (0, 0, 320, 852);
			} else if (metrics.Destination is SimulatedModalPageSheetMetrics) {
				rendered = ipad;
			} else if (metrics.Destination is SimulatedModalFormSheetMetrics) {
				rendered = new RectangleF (0, 0, 540, 620);
			} else {
				if (model.ProxiedObject is UIView)
					rendered = ((UIView)model.ProxiedObject).Frame;		// Size the window to it
				else
					rendered = RenderAsPad.Value ? ipad : full;
			}

			// With no orientation metric the size is portrait. Landscape swaps width and height,
			// so 320x480 becomes 480x320, except for freeform sizes, which are kept as given.
			var orientation = (metrics.Orientation == null || metrics.Orientation.IsPortrait) ? UIDeviceOrientation.Portrait : UIDeviceOrientation.LandscapeLeft;
			if (!(metrics.Destination is SimulatedFreeformSizeMetrics) && orientation == UIDeviceOrientation.LandscapeLeft)
				rendered = new RectangleF (rendered.Location.X, rendered.Location.Y, rendered.Height, rendered.Width);
			
			var modelRendered = rendered;
			
			// Take out the space that the status bar will occupy when drawn over the top
			if (!ServerParser.AtLeastiOS7) {
				// Before iOS 7, a view controller at the top of a xib, or with no parent, keeps
				// the full height. Other models start below the status bar, so a 480-high frame
				// with a 20-high status bar becomes y 20, height 460.
				if (!(model is ProxiedViewController) || !(model.Parent is Xib || model.Parent == null)) {
					modelRendered.Y += status.Height;
					modelRendered.Height -= status.Height;
				}
			}
			
			model.Frame = modelRendered;
			
			// Carry ratio into the scene
			if (model.Parent is Scene) {
				var parent = (Scene)model.Parent;
				// The scene keeps its position and takes the untrimmed rendered size.
				parent.Frame = new RectangleF (parent.Frame.Location, rendered.Size);
			}
			
			window.Frame = new RectangleF (PointF.Empty, rendered.Size);
		}

		/// <summary>
		/// Installs childController inside a plain holder controller that becomes the window's
		/// root. The containment calls run in order: add the child, add its view, then
		/// DidMoveToParentViewController.
		/// </summary>
		static void EmbedViewController (ProxiedUiKitObject vcModel, UIViewController childController, UIWindow window)
		{
			try {
				if (childController is UIPageViewController)
					((UIPageViewController)childController).Delegate = new TypeInstantiators.PageViewControllerDelegate();
				
				var holder = new UIViewController ();
				holder.AddChildViewController (childController);
				holder.View.Add (childController.View);
				childController.DidMoveToParentViewController (holder);
				window.RootViewController = holder;
				
				// The child's view is sized to the model frame chosen by SetDesiredFrame, at
				// origin zero inside the holder.
				childController.View.Frame = new RectangleF (PointF.Empty, vcModel.Frame.Size);
			} catch (Exception ex) {
				vcModel.SetError (ex);
				
				// On failure the error is recorded on the model, and an inset error placeholder
				// controller is embedded in the child's place instead.
				EmbedViewController (vcModel, new PlaceholderViewController (vcModel.DisplayClassName, PlaceholderStyle.Error | PlaceholderStyle.Inset | PlaceholderStyle.CenterViewController, null, null), window);
			}
		}
	}
}
