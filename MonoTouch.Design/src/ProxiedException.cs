/*
 * Wraps any exception by copying its type name, stack trace and full text into strings at
 * construction. Serialization stores these three strings under their own keys beside the base
 * data, and the deserializing constructor reads them back. ToString and StackTrace return the
 * stored copies.
 */
using System;
using System.Runtime.Serialization;

namespace MonoTouch.Design
{
	/// <summary>
	/// Carries an exception to the client as text, so it deserializes without the assembly that
	/// declared the original exception.
	/// </summary>
	[Serializable]
	public class ProxiedException : Exception
	{
		readonly string typeName;
		readonly string stackTrace;
		readonly string description;

		public string TypeName { get { return typeName; } }

		public override string StackTrace { get { return stackTrace; } }

		/// <summary>
		/// The message goes through the base constructor, but inner itself is not kept as
		/// InnerException.
		/// </summary>
		public ProxiedException (Exception inner) : base (inner.Message)
		{
			typeName = inner.GetType ().FullName;
			stackTrace = inner.StackTrace;
			description = inner.ToString ();
		}

		protected ProxiedException (SerializationInfo info, StreamingContext context) : base (info, context)
		{
			typeName = info.GetString ("TypeName");
			stackTrace = info.GetString ("Trace");
			description = info.GetString ("Description");
		}

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue ("TypeName", typeName);
			info.AddValue ("Trace", stackTrace);
			info.AddValue ("Description", description);
		}

		public override string ToString ()
		{
			return description;
		}
	}
}
