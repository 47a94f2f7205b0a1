/*
 * Add discards the proxy, and GetProxy returns null for every URI.
 */
using System;
using System.Net;

namespace Xamarin.Components.Ide.Web
{
	public class DefaultProxyCache: IProxyCache
	{
		public DefaultProxyCache ()
		{
		}
		
		public void Add (IWebProxy proxy)
		{
		}
		
		public IWebProxy GetProxy (System.Uri uri)
		{
			return null;
		}
	}

}
