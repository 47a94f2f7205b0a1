using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace MonoTouch.Design
{
	/// <summary>
	/// A class of a custom assembly the designer can place. Type lives only where the assembly is loaded;
	/// StaticCtorException travels as a ProxiedException, so the client needs neither assembly.
	/// </summary>
	[Serializable]
	public class CustomClassInfo
	{
		[NonSerialized]
		Type type;
		[NonSerialized]
		Exception staticCtorException;
		ProxiedException sentStaticCtorException;

		public Type Type {
			get { return type; }
			set { type = value; }
		}

		public string ObjCTypeName { get; set; }
		public CustomPropertyInfo[] CustomProperties { get; set; }
		public CatalogItem CatalogItem { get; set; }
		public string ToolboxCategory { get; set; }
		public bool RequiresAttribute { get; set; }

		public Exception StaticCtorException {
			get { return staticCtorException ?? sentStaticCtorException; }
			set { staticCtorException = value; }
		}

		[OnSerializing]
		void OnSerializing (StreamingContext context)
		{
			if (staticCtorException != null)
				sentStaticCtorException = staticCtorException as ProxiedException ?? new ProxiedException (staticCtorException);
		}
	}

	/// <summary>
	/// A property of a custom class shown in the property panel. Format is "boolean", "number", "string",
	/// "size" or "color"; Values holds the (name, value) pairs of an enum as a Tuple&lt;string, object&gt;[].
	/// </summary>
	[Serializable]
	public class CustomPropertyInfo
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string Format { get; set; }
		public string FormatHint { get; set; }
		public object Values { get; set; }
	}

	/// <summary>
	/// The site of components created for the design surface: they see DesignMode as true.
	/// </summary>
	public class DesignerSite : ISite
	{
		public IComponent Component { get; set; }
		public System.ComponentModel.IContainer Container { get; set; }
		public bool DesignMode {
			get { return true; }
		}
		public string Name { get; set; }

		public object GetService (Type serviceType)
		{
			return null;
		}
	}
}
