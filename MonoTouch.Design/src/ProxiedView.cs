using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	/// <summary>
	/// A view, and the model of every leaf view. Subviews follow the elements of SubviewsElement:
	/// adding a child puts its element there and keeps the array in the same order.
	/// </summary>
	[Serializable]
	public class ProxiedView : ProxiedUiKitObject
	{
		[ThreadStatic]
		static int constraintUpdatePhase;

		public ProxiedView ()
		{
			Subviews = new ProxiedView [0];
			Constraints = new Constraint [0];
		}

		public ProxiedView[] Subviews { get; set; }
		public IEnumerable<Constraint> Constraints { get; internal set; }
		public RectangleF BaselineFrame { get; set; }
		public SizeF IntrinsicSize { get; set; }

		public virtual bool CanConstrain {
			get { return true; }
		}

		public bool TranslatesAutoresizingMaskIntoConstraints {
			get { return Element.AttributeOrDefault<bool> ("translatesAutoresizingMaskIntoConstraints", true); }
		}

		public virtual XElement SubviewsElement {
			get { return Element.Element ("subviews"); }
		}

		internal static bool InConstraintUpdatePhase {
			get { return constraintUpdatePhase > 0; }
		}

		/// <summary>
		/// Until the result is disposed, frames assigned to views are their constrained frames.
		/// </summary>
		public static IDisposable StartConstraintUpdatePhase ()
		{
			constraintUpdatePhase++;
			return new PhaseEnd ();
		}

		sealed class PhaseEnd : IDisposable
		{
			bool ended;

			public void Dispose ()
			{
				if (!ended)
					constraintUpdatePhase--;
				ended = true;
			}
		}

		protected virtual void CreateSubviewsElement (XName elementName, XObject content)
		{
			Element.Add (new XElement (elementName ?? "subviews", content));
		}

		protected override void AddChildCore (ModelObject child, int index)
		{
			var container = SubviewsElement;
			if (container == null)
				CreateSubviewsElement (null, child.Element);
			else
				container.InsertAt (index, child.Element);
			child.Parent = this;
			SyncSubviews (child);
		}

		internal override void ChildAdded (ModelObject child)
		{
			SyncSubviews (child);
		}

		void SyncSubviews (ModelObject added)
		{
			var container = SubviewsElement;
			if (container == null)
				return;
			var nodes = container.Elements ().ToList ();
			Subviews = Subviews.Concat (new[] { added as ProxiedView })
				.Where (v => v != null && v.Element.Parent == container).Distinct ()
				.OrderBy (v => nodes.IndexOf (v.Element)).ToArray ();
		}

		public override bool CanAddChild (ModelObject child)
		{
			return this is IContainer && child is ProxiedView;
		}

		/// <summary>
		/// Views kept beside the subviews, such as headers and footers; entries may be null.
		/// </summary>
		protected virtual IEnumerable<ProxiedView> GatherSupportViews ()
		{
			return Enumerable.Empty<ProxiedView> ();
		}

		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			MatchSubviews (element, SubviewsElement, idProvider);
			MatchById (Constraints, element.Element ("constraints"), idProvider);
		}

		protected virtual void MatchSubviews (XElement element, XElement subviews, IIdProvider idProvider)
		{
			MatchById (Subviews, subviews, idProvider);
		}

		/// <summary>
		/// Each model takes the child of the container with its id, or, without an id (segments),
		/// the child at its own position.
		/// </summary>
		internal static void MatchById (IEnumerable<ModelObject> models, XElement container, IIdProvider idProvider)
		{
			if (models == null || container == null)
				return;
			int index = 0;
			foreach (var model in models) {
				var id = model.Id;
				var element = id == null ? container.Elements ().ElementAtOrDefault (index) : container.Elements ().FirstOrDefault (e => e.GetId () == id);
				if (element != null)
					model.Match (element, idProvider);
				index++;
			}
		}

		public override void ResetIds (IDictionary<string, string> idMap)
		{
			base.ResetIds (idMap);
			foreach (var view in GatherSupportViews ().Where (v => v != null))
				view.ResetIds (idMap);
		}

		public override IEnumerable<string> WalkUsedIds ()
		{
			return base.WalkUsedIds ().Concat (GatherSupportViews ().Where (v => v != null).SelectMany (v => v.WalkUsedIds ())).Distinct ();
		}
	}
}
