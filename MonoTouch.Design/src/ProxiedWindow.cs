/*
 * Window proxy with no behavior beyond the ProxiedView it extends.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
	public class ProxiedWindow: ProxiedView
	{		
		public ProxiedWindow ()
		{
		}
	}
}
