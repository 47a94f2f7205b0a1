using System;
using System.Xml.XPath;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedSearchBar: ProxiedBar
	{
		/// <summary>
		/// An empty prompt counts as no prompt.
		/// </summary>
		public bool HasPrompt
		{
			get
			{
				var promptAttribute = Element.AttributeOrDefault("prompt", null);
				return !String.IsNullOrEmpty(promptAttribute);
			}
		}
		
		public bool HasScopeBar
		{
			get
			{
				return Element.AttributeOrDefault<bool>("showsScopeBar", false);
			}
		}
		
		/// <summary>
		/// Name used to look up the default size; a prompt and a scope bar together pick the
		/// combined size.
		/// </summary>
		public string SizeName
		{
			get
			{
				bool hasPrompt = HasPrompt;
				bool hasScopeBar = HasScopeBar;
				if (hasPrompt && hasScopeBar != false)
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
