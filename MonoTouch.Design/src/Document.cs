using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// A storyboard or a xib. It hands out ids unused in it, and knows the default sizes of the
	/// views whose height follows their content.
	/// </summary>
	[Serializable]
	public abstract class Document : VisualObject, IIdProvider
	{
		const string IdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		static readonly Random random = new Random ();
		static readonly Dictionary<string, SizeF> DefaultSizes = new Dictionary<string, SizeF> {
			{ "NavigationBar", new SizeF (320, 44) },
			{ "NavigationBarWithPrompt", new SizeF (320, 74) },
			{ "SearchBar", new SizeF (320, 44) },
			{ "SearchBarWithPrompt", new SizeF (320, 75) },
			{ "SearchBarWithScopeBar", new SizeF (320, 88) },
			{ "SearchBarWithPromptAndScopeBar", new SizeF (320, 119) },
		};

		readonly HashSet<string> givenIds = new HashSet<string> ();

		public bool UseAutolayout { get; internal set; }

		internal abstract IEnumerable<ModelObject> TopLevelObjects { get; }

		public ModelObject FindById (string id)
		{
			return TopLevelObjects.FirstOrDefault (m => m.Id == id);
		}

		/// <summary>
		/// Puts a scene loaded by itself in the place of the scene with the same id.
		/// </summary>
		public abstract void ReplaceToplevelById (Scene scene);

		/// <summary>
		/// Ids in the 3-2-3 form ("TfA-rG-Cmq"), none of them used in the document or given before.
		/// </summary>
		public string CreateId ()
		{
			var used = new HashSet<string> (WalkUsedIds ());
			string id;
			do {
				var text = new StringBuilder ();
				lock (random)
					for (int i = 0; i < 10; i++)
						text.Append (i == 3 || i == 6 ? '-' : IdCharacters [random.Next (IdCharacters.Length)]);
				id = text.ToString ();
			} while (used.Contains (id) || !givenIds.Add (id));
			return id;
		}

		public SizeF GetDefaultSize (string name)
		{
			return DefaultSizes [name];
		}
	}

	/// <summary>
	/// The storyboard; GlobalTintColor is the native tint on the server.
	/// </summary>
	[Serializable]
	public class Storyboard : Document
	{
		readonly List<Scene> scenes = new List<Scene> ();
		[NonSerialized]
		object globalTintColor;

		public IEnumerable<Scene> Scenes { get { return scenes; } }
		public object GlobalTintColor { get { return globalTintColor; } set { globalTintColor = value; } }
		internal SimulatedMetricsContainer DefaultMetrics { get; set; }

		internal override IEnumerable<ModelObject> TopLevelObjects {
			get { return scenes.Concat (scenes.Select (s => (ModelObject)s.ViewController)).Where (m => m != null); }
		}

		internal void AddScene (Scene scene)
		{
			scenes.Add (scene);
		}

		public override void ReplaceToplevelById (Scene scene)
		{
			int index = scenes.FindIndex (s => s.Id == scene.Id);
			if (index < 0)
				scenes.Add (scene);
			else
				scenes [index] = scene;
			scene.Parent = this;
		}

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			ProxiedView.MatchById (scenes, element.Element ("scenes"), idProvider);
		}

		/// <summary>
		/// The metrics a controller is shown with: its own, else those inferred from the controller
		/// that leads to it (a navigation or tab bar controller, or a push), else the document's defaults.
		/// </summary>
		public SimulatedMetricsContainer CalculateMetrics (ProxiedViewController vc)
		{
			return CalculateMetrics (vc, new HashSet<ProxiedViewController> ());
		}

		SimulatedMetricsContainer CalculateMetrics (ProxiedViewController vc, HashSet<ProxiedViewController> seen)
		{
			seen.Add (vc);
			var result = new SimulatedMetricsContainer ();
			Segue segue = null;
			// A segue under any element of a scene (a cell, a button, a bar button item) leaves from its controller.
			var source = scenes.Where (s => s.ViewController != null && !seen.Contains (s.ViewController))
				.FirstOrDefault (s => (segue = s.Element.Descendants ("segue").Select (e => new Segue (e))
					.FirstOrDefault (g => g.Destination == vc.Id)) != null)?.ViewController;
			var inherited = source == null ? DefaultMetrics ?? result : CalculateMetrics (source, seen);
			result.StatusBar = inherited.StatusBar;
			result.Destination = inherited.Destination;
			result.Orientation = inherited.Orientation;
			var navigation = source as ProxiedNavigationController;
			if (navigation != null) {
				if (navigation.NavigationBar != null && !navigation.NavigationBarHidden)
					result.TopBar = new SimulatedNavigationBarMetrics ();
				if (navigation.Toolbar != null && !navigation.ToolbarHidden)
					result.BottomBar = new SimulatedToolbarMetrics ();
			} else if (source is ProxiedTabBarController && segue.RichKind == "tab") {
				result.BottomBar = new SimulatedTabBarMetrics ();
			} else if (source != null && segue.RichKind == "push") {
				if (inherited.TopBar != null)
					result.TopBar = new SimulatedNavigationBarMetrics { ParentNavigationItem = source.NavigationItem };
				result.BottomBar = inherited.BottomBar;
			}
			var own = vc.SimulatedMetrics;
			result.StatusBar = own.StatusBar ?? result.StatusBar;
			result.Destination = own.Destination ?? result.Destination;
			result.Orientation = own.Orientation ?? result.Orientation;
			result.BottomBar = own.BottomBar ?? result.BottomBar;
			if (own.TopBar != null)
				result.TopBar = own.TopBar;
			return result;
		}
	}

	[Serializable]
	public class Xib : Document
	{
		readonly List<ModelObject> objects = new List<ModelObject> ();

		public IEnumerable<ModelObject> Objects { get { return objects; } }

		internal override IEnumerable<ModelObject> TopLevelObjects { get { return objects; } }

		internal void AddObject (ModelObject model)
		{
			objects.Add (model);
		}

		// A xib holds no scenes, so there is none to replace.
		public override void ReplaceToplevelById (Scene scene)
		{
		}

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			ProxiedView.MatchById (objects, element.Element ("objects"), idProvider);
		}
	}

	/// <summary>
	/// A storyboard scene; its id is the sceneID, and its controller the object that is the
	/// scene's "viewController" member.
	/// </summary>
	[Serializable]
	public class Scene : VisualObject
	{
		public ProxiedViewController ViewController { get; internal set; }

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			var controller = element.Descendants ().FirstWithAttributeValue ("sceneMemberID", "viewController");
			if (ViewController != null && controller != null)
				ViewController.Match (controller, idProvider);
		}
	}

	/// <summary>
	/// The device a document targets (its targetRuntime).
	/// </summary>
	public enum DeviceTrait { Phone, Pad }

	/// <summary>
	/// The elements of a document's header, named in the server's type map.
	/// </summary>
	[Serializable]
	public class Dependencies
	{
	}

	[Serializable]
	public class Deployment
	{
	}

	[Serializable]
	public class Development
	{
	}

	[Serializable]
	public class Plugin
	{
	}
}
