/*
 * Carries one change notification for a PObject container: the action, the key, and the old and
 * new items. All four properties are set once by the internal constructor and are read-only
 * outside it.
 */
using System;

namespace Xamarin.MacDev
{
	#region EventArgs

	public sealed class PObjectContainerEventArgs : EventArgs
	{
		public PObjectContainerAction Action {
			get;
			private set;
		}

		public string Key {
			get;
			private set;
		}

		public PObject OldItem {
			get;
			private set;
		}

		public PObject NewItem {
			get;
			private set;
		}

		internal PObjectContainerEventArgs (PObjectContainerAction action, string key, PObject oldItem, PObject newItem)
		{
			Action = action;
			Key = key;
			OldItem = oldItem;
			NewItem = newItem;
		}
	}
	#endregion
}
