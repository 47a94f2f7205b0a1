/*
 * Writes either a whole storyboard or the XML element of one model object to a text writer,
 * through an XcodeStyleXmlWriter that is closed afterwards.
 */
using System.IO;
using System.Xml.Linq;

using MonoTouch.UIKit;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.Design {
    public class Serializer {
            public Serializer () {
            }

            public static void Serialize (Storyboard storyboard, TextWriter writer)
            {
                // The declaration is written with encoding UTF-8 and standalone="no".
                var xdoc = new XDocument (new XDeclaration("1.0", "UTF-8", "no"), storyboard.Element);
                var tw = new XcodeStyleXmlWriter (writer);
		xdoc.Save (tw);
                tw.Close ();
            }
	    
	    /// <summary>
	    /// Only the element is written, with no XML declaration; a thing that is not a ModelObject
	    /// makes the cast throw.
	    /// </summary>
	    public static void Serialize (object thing, TextWriter writer, Storyboard context = null)
	    {
                var tw = new XcodeStyleXmlWriter (writer);
                ((ModelObject) thing).Element.WriteTo (tw);
                tw.Close ();
	    }
    }
}
