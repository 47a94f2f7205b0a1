/*
 * Keeps credentials in memory in two dictionaries keyed by URI, one for proxy authentication and
 * one for request authentication. Add stores the entry for its URI and GetCredentials returns it,
 * or null when absent. Any other credential type throws NotSupportedException in both methods.
 */
using System.Collections.Generic;
using System.Net;

namespace Xamarin.Components.Ide.Web
{
	public class DefaultCredentialCache : ICredentialCache
	{
		Dictionary<System.Uri, ICredentials> proxyCredentials = new Dictionary <System.Uri, ICredentials> ();
		Dictionary<System.Uri, ICredentials> requestCredentials = new Dictionary <System.Uri, ICredentials> ();
		
		public DefaultCredentialCache ()
		{
		}
		
		public void Add (System.Uri uri, ICredentials credentials, CredentialType credentialType)
		{
			switch (credentialType)
			{
				case CredentialType.ProxyAuthentication:
					// Indexer assignment replaces an existing entry, so adding a duplicate URI
					// does not throw.
					proxyCredentials [uri] = credentials;
					break;
				case CredentialType.RequestAuthentication:
					requestCredentials [uri] = credentials;
					break;
				default:
					throw new System.NotSupportedException ("This credential type is not supported");
			}
		}
		
		public ICredentials GetCredentials (System.Uri uri, CredentialType credentialType)
		{
			ICredentials credentials = null;
			switch (credentialType) {
				case CredentialType.ProxyAuthentication:
					proxyCredentials.TryGetValue (uri, out credentials);
					break;
				case CredentialType.RequestAuthentication:
					requestCredentials.TryGetValue (uri, out credentials);
					break;
				default:
					throw new System.NotSupportedException ("This credential type is not supported");
			}
			return credentials;
		}
	}

}
