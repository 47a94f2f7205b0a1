// Stands in for the iOS toolkit: the attributes that name selectors and classes.
using System;

namespace MonoTouch.Foundation
{
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = false)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute ()
		{
		}

		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; private set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute ()
		{
		}

		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
