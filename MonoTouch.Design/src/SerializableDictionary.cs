/*
 * A string-keyed dictionary marked serializable, whose protected constructor lets deserialization
 * rebuild it through the Dictionary base.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MonoTouch.Design
{
	[Serializable]
	public class SerializableDictionary<TValue> : Dictionary<string, TValue>
	{
		public SerializableDictionary ()
		{
		}

		protected SerializableDictionary (SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
	}
}
