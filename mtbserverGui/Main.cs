using MonoMac.AppKit;

namespace mtbserverGui
{
	static class MainClass
	{
		static void Main (string [] args)
		{
			NSApplication.SharedApplication.Delegate = new AppDelegate ();
			NSApplication.Main (args);
		}
	}
}
