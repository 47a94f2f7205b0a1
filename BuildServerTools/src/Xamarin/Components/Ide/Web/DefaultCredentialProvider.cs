/*
 * Supplies no credentials: GetCredentials ignores every argument and returns null, whether or not
 * it is a retry.
 */
using System;
using System.Net;
using Xamarin.Components.Ide.Web;

namespace Xamarin.Components.Ide.Web
{
	public class DefaultCredentialProvider : ICredentialProvider
	{
	
		public DefaultCredentialProvider ()
		{
		}
		
		public ICredentials GetCredentials (Uri uri, IWebProxy proxy, CredentialType credentialType, ICredentials existingCredentials, bool retrying)
		{
			return null;
		}
	}
}
