/*
 * Supplies credentials for a URI through a proxy, given any existing ones and a retry flag.
 */
using System;
using System.Net;

namespace Xamarin.Components.Ide.Web
{
	public interface ICredentialProvider
	{
		ICredentials GetCredentials (Uri uri, IWebProxy proxy, CredentialType credentialType, ICredentials existingCredentials, bool retrying);
	}
}
