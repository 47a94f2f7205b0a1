using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using MonoTouch.Design;
using Xunit;

namespace Design.Tests
{
	public class ParserTests
	{
		public class NativeView
		{
			public float Alpha { get; set; }
		}

		// Makes native objects and records the overloads that see each node, as a server parser does.
		class RecordingParser : Parser
		{
			public readonly List<string> Calls = new List<string> ();

			protected override object InstantiateNativeObject (ParseContext context, out ProxiedException error)
			{
				error = null;
				return context.ModelObject == null ? null : new NativeView ();
			}

			protected virtual bool ParseElement (NativeView view, ParseContext context)
			{
				Calls.Add ("native " + context.LocalName);
				return context.LocalName == "claimed";
			}

			protected override bool ParseElement (ProxiedButton model, ParseContext context)
			{
				Calls.Add ("button " + context.LocalName);
				return false;
			}

			protected override bool ParseElement (ProxiedView model, ParseContext context)
			{
				Calls.Add ("view " + context.LocalName);
				return base.ParseElement (model, context);
			}

			protected override void ParseUnknownElement (ParseContext context)
			{
				throw new NotSupportedException (context.LocalName);
			}
		}

		[Fact]
		public void NodesGoToNativeThenModelOverloadsThenProperties ()
		{
			var parser = new RecordingParser ();
			var context = new ParseContext (null, null, XElement.Parse (@"<view id='vw1-00-001'>
	<subviews>
		<button alpha='0.5' claimed='YES' id='bt1-00-001'>
			<rect key='frame' x='1' y='2' width='3' height='4'/>
			<integer key='alpha' value='2'/>
		</button>
		<label id='lb1-00-001'/>
	</subviews>
</view>"), null, null);
			parser.Parse (context);
			var view = (ProxiedView)context.ModelObject;
			var button = view.Subviews [0];

			Assert.Equal (new[] { "native alpha", "button alpha", "view alpha", "native claimed", "native rect", "button rect", "view rect" }, parser.Calls.GetRange (2, 7));
			Assert.Equal (0.5f, ((NativeView)button.ProxiedObject).Alpha);
			Assert.Same (button.ProxiedObject, context.Cache ["bt1-00-001"]);
			Assert.Equal (new RectangleF (1, 2, 3, 4), button.Frame);
			Assert.Equal ("System.NotSupportedException", button.Error.TypeName);
			Assert.Null (view.Error);
			Assert.Equal (2, view.Subviews.Length);
		}
	}
}
