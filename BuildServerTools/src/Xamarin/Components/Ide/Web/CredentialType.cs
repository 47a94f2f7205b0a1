/*
 * Separates proxy credentials from request credentials in the caches and providers that take it.
 */
namespace Xamarin.Components.Ide.Web
{
	public enum CredentialType
	{
		ProxyAuthentication,
		RequestAuthentication
	}
}
