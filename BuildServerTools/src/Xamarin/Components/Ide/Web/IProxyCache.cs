/*
 * Stores web proxies and returns a proxy for a given URI.
 */
using System;
using System.Net;

namespace Xamarin.Components.Ide.Web
{
	public interface IProxyCache
	{
		void Add (IWebProxy proxy);
		IWebProxy GetProxy (Uri uri);
	}
}
