/*
 * Stores credentials by URI and credential type, and returns them for a URI and type.
 */
using System;
using System.Net;

namespace Xamarin.Components.Ide.Web
{
	public interface ICredentialCache
	{
		void Add (Uri uri, ICredentials credentials, CredentialType credentialType);
		ICredentials GetCredentials (Uri uri, CredentialType credentialType);
	}
}
