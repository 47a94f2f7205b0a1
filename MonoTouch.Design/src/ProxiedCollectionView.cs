/*
 * Collection view proxy that routes each added child to its place in the XML. Cells go inside a
 * "cells" element, header and footer reusable views are placed as siblings right after that
 * element, and a flow layout is inserted as the first child element. Other kinds of child go to
 * ThrowChildNotSupportException. Header and footer proxies are kept in properties, rematched after
 * the base Match and returned as support views. ResetIds also gives the layout element a new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MonoTouch.Design
{
    [Serializable]
	public class ProxiedCollectionView: ProxiedView, IContainer
	{
		public static readonly string FooterViewKey = "sectionFooterView"; 
		public static readonly string HeaderViewKey = "sectionHeaderView";
		public static readonly string CollectionLayout = "collectionViewLayout";
		public ProxiedCollectionReusableView HeaderView { get; set; }
		public ProxiedCollectionReusableView FooterView { get; set; }
		
		public XElement Layout
		{
			get
			{
				return Element.ElementByKey (CollectionLayout);
			}
		}
		
		public override XElement SubviewsElement
		{
			get
			{
				return Element.Element ("cells");
			}
		}
		
		public ProxiedCollectionView ()
		{
		}
		
		protected override void AddChildCore (ModelObject child, int index)
		{
			if (child is ProxiedCollectionReusableView) {
				// do not allow header/footer to reassign
				bool isExistingSupplementaryView = Element.ElementByKey (FooterViewKey) != null && 
				    child.Element.AttributeOrDefault ("key", null) == FooterViewKey || 
				    Element.ElementByKey (HeaderViewKey) != null && 
				    child.Element.AttributeOrDefault ("key", null) == HeaderViewKey;
				// This groups as (footer present and child keyed as footer) or (header present and
				// child keyed as header), because && binds tighter than ||, so such a child is
				// dropped without error.
				if (isExistingSupplementaryView)
					return;
				
				// add the supplementary views as sibling of cell container
				if (SubviewsElement == null)
					CreateSubviewsElement (null, null);
				// AddAfterSelf inserts directly after the cells element, so a second supplementary
				// view ends up before the first one.
				SubviewsElement.AddAfterSelf (child.Element);
			} else if (child is ProxiedCollectionViewCell) {
				// The first cell creates the cells element with itself as its content; later cells
				// are appended to it.
				if (SubviewsElement == null)
					CreateSubviewsElement ("cells", child.Element);
				else
					SubviewsElement.Add (child.Element);
			} else if (child is ProxiedCollectionViewFlowLayout) {
				// Only one layout is kept; a second flow layout is ignored without error.
				if (Element.ElementByKey (CollectionLayout) == null) {
					Element.AddFirst (child.Element);
				}
			} else {
				ThrowChildNotSupportException (child);
			}
		}
		
		public override bool CanAddChild (ModelObject child)
		{
			return (child is ProxiedCollectionViewCell || child is ProxiedCollectionReusableView) || child is ProxiedCollectionViewFlowLayout;
		}
		
		protected override void CreateSubviewsElement (XName elementName, XObject content)
		{
			base.CreateSubviewsElement ("cells", content);
		}
		
		protected override IEnumerable<ProxiedView> GatherSupportViews ()
		{
			// Either entry is null when no header or footer has been set.
			return new ProxiedCollectionReusableView[] { HeaderView, FooterView };
		}
		
		public override void Match (XElement element, IIdProvider idProvider)
		{
			base.Match (element, idProvider);
			if (HeaderView != null)
				HeaderView.Match (element.ElementByKey (HeaderViewKey), idProvider);
			if (FooterView != null)
				FooterView.Match (element.ElementByKey (FooterViewKey), idProvider);
		}
		
		public override void ResetIds (System.Collections.Generic.IDictionary<string, string> idMap)
		{
			// The layout is found by its key attribute. It is given an id attribute, created empty
			// if absent, and sent to SetNewId with the same map before the base resets the rest.
			var collectionLayout = this.Element.Elements().FirstOrDefault(e => e.AttributeOrDefault("key", null) == CollectionLayout);
			if (collectionLayout != null)
				SetNewId(collectionLayout.AttributeOrCreate("id", ""), idMap);
			base.ResetIds (idMap);
		}
		
		public override IEnumerable<string> WalkUsedIds ()
		{
			return base.WalkUsedIds ();
		}
	}
}
