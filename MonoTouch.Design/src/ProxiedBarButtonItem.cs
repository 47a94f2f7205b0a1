/*
 * Proxy for a bar button item that hosts one custom view taken from a fixed list of view proxy
 * types. Wrap builds a new item from an XML template, resets its ids and then adds the given
 * child. AddChildCore stores that child as the item's custom view. CanWrapChild and CanAddChild
 * check the same static type list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedBarButtonItem : ProxiedBarItem
    {
        /// <summary>
        /// Checked against the child's exact runtime type, so a subclass of a listed type is
        /// accepted only if it is listed itself.
        /// </summary>
        static readonly List<Type> SupportedChildren;
        
        public bool IsFixedOrFlexibleSpace
        {
            get
            {
                string systemItem = Element.AttributeOrDefault("systemItem", null);
                // True only when the systemItem attribute marks the item as a fixed or flexible
                // space; a missing attribute gives false.
                return systemItem == "fixedSpace" || systemItem == "flexibleSpace";
            }
        }

        static ProxiedBarButtonItem()
        {
            var supported = new List<Type>();

            supported.Add(typeof(ProxiedButton));
            supported.Add(typeof(ProxiedViewWithChildren));
            supported.Add(typeof(ProxiedPageControl));
            supported.Add(typeof(ProxiedProgressView));
            supported.Add(typeof(ProxiedSearchBar));
            supported.Add(typeof(ProxiedSegmentedControl));
            supported.Add(typeof(ProxiedSlider));
            supported.Add(typeof(ProxiedStepper));
            supported.Add(typeof(ProxiedSwitch));
            supported.Add(typeof(ProxiedTextField));
            supported.Add(typeof(ProxiedView));

            SupportedChildren = supported;
        }

        public ProxiedBarButtonItem()
        {
        }

        public static ProxiedBarButtonItem Wrap(ModelObject child, IIdProvider idProvider)
        {
            var item = new ProxiedBarButtonItem();
            // Match binds the new item to the template element before its ids are reset.
            item.Match(XElement.Parse("<barButtonItem style=\"plain\" id=\"TfA-rG-Cmq\"/>"), idProvider);
            // The reset runs before AddChild, so the child's element is not yet inside the item
            // when it happens.
            ModelObject.ResetIds(new ModelObject[] { item });
            item.AddChild(child);
            return item;
        }

        protected override void AddChildCore(ModelObject child, int index)
        {
            // The key makes the child the item's custom view; ReplaceNodes replaces any existing
            // content, so an item holds at most one child.
            child.Element.SetAttributeValue("key", "customView");
            // A segmented control hosted in a bar also gets the bar segment style attribute.
            if (child is ProxiedSegmentedControl)
                child.Element.SetAttributeValue("segmentControlStyle", "bar");
            Element.ReplaceNodes(child.Element);
        }

        public override bool CanAddChild(ModelObject child)
        {
            return CanWrapChild(child);
        }

		public static bool CanWrapChild (ModelObject child)
		{
            return SupportedChildren.Contains(child.GetType());
		}
    }
}
