/*
 * Search bar proxy that reads its prompt and scope bar settings from XML attributes and combines
 * them into one of four size names.
 */
using System;
using System.Xml.XPath;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedSearchBar: ProxiedBar
	{
		public bool HasPrompt
		{
			get
			{
				return !String.IsNullOrEmpty(Element.AttributeOrDefault("prompt", null));
			}
		}
		
		public bool HasScopeBar
		{
			get
			{
				// A missing showsScopeBar attribute counts as false.
				return Element.AttributeOrDefault<bool>("showsScopeBar", false);
			}
		}
		
		public string SizeName
		{
			get
			{
				bool hasPrompt = HasPrompt;
				bool hasScopeBar = HasScopeBar;
				// Example: a non-empty prompt and a true scope bar flag give
				// SearchBarWithPromptAndScopeBar; an empty prompt counts as no prompt.
				if (hasPrompt && hasScopeBar)
					return "SearchBarWithPromptAndScopeBar";
				else if (hasPrompt)
					return "SearchBarWithPrompt";
				else if (hasScopeBar)
					return "SearchBarWithScopeBar";
				else
					return "SearchBar";
			}
		}
		
		public ProxiedSearchBar()
		{
			
		}
	}
}
