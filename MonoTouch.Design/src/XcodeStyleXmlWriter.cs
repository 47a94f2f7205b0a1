/*
 * Implements XmlWriter by writing text straight to a TextWriter, with a stack of open elements
 * deciding the layout. A start tag stays open until content, a child or the end arrives, so an
 * element ended with nothing in it becomes self-closing. Each child, comment or processing
 * instruction starts a new line indented by the stack depth, unless its parent already holds text;
 * then it stays inline so the text is not changed. WriteState is set by hand in these calls, and
 * no call checks the order, so callers must follow the usual XmlWriter sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MonoTouch.Design
{
	/// <summary>
	/// Writes XML the way the document tool does: a UTF-8 declaration, one element per line indented by four
	/// spaces, attributes in document order on the element's line, and empty elements closed as "&lt;name/&gt;".
	/// Elements holding text keep it inline.
	/// </summary>
	public class XcodeStyleXmlWriter : XmlWriter
	{
		/// <summary>
		/// Records whether a child (element, comment or processing instruction) and whether text
		/// were written, which decides where the closing tag goes.
		/// </summary>
		class OpenElement
		{
			public string Name;
			public bool HasChildren, HasText;
		}

		readonly TextWriter writer;
		readonly Stack<OpenElement> open = new Stack<OpenElement> ();
		/// <summary>
		/// startTagOpen means the name and attributes are written but '&gt;' is not. wroteAny
		/// suppresses the newline before the very first output.
		/// </summary>
		bool startTagOpen, inAttribute, wroteAny;
		WriteState state = WriteState.Start;

		public XcodeStyleXmlWriter (TextWriter writer)
		{
			this.writer = writer;
		}

		public override WriteState WriteState {
			get { return state; }
		}

		public override void WriteStartDocument ()
		{
			WriteDeclaration (null);
		}

		public override void WriteStartDocument (bool standalone)
		{
			WriteDeclaration (standalone ? "yes" : "no");
		}

		void WriteDeclaration (string standalone)
		{
			writer.Write ("<?xml version=\"1.0\" encoding=\"UTF-8\"");
			if (standalone != null)
				writer.Write (" standalone=\"" + standalone + "\"");
			writer.Write ("?>");
			wroteAny = true;
			state = WriteState.Prolog;
		}

		public override void WriteEndDocument ()
		{
			// Closes any elements still open, then ends the output with a newline.
			while (open.Count > 0)
				WriteEndElement ();
			writer.Write ('\n');
			state = WriteState.Start;
		}

		public override void WriteStartElement (string prefix, string localName, string ns)
		{
			var parent = BeginContent (false);
			// Inside an element that already has text, the child goes inline, because an added
			// newline and indent would become part of that text.
			if (parent == null || !parent.HasText)
				NewLine (open.Count);
			var name = string.IsNullOrEmpty (prefix) ? localName : prefix + ":" + localName;
			writer.Write ("<" + name);
			open.Push (new OpenElement { Name = name });
			startTagOpen = true;
			state = WriteState.Element;
		}

		public override void WriteEndElement ()
		{
			var element = open.Pop ();
			// Nothing followed the start tag, so it closes as an empty element: start "rect", one
			// attribute, then end gives <rect x="1"/>.
			if (startTagOpen) {
				writer.Write ("/>");
				startTagOpen = false;
			} else {
				// The closing tag gets its own line at the parent's depth only when the element
				// had children and no text; a text-only element closes right after its text.
				if (element.HasChildren && !element.HasText)
					NewLine (open.Count);
				writer.Write ("</" + element.Name + ">");
			}
			state = open.Count > 0 ? WriteState.Content : WriteState.Prolog;
		}

		/// <summary>
		/// Closing the start tag first makes the element end as &lt;name&gt;&lt;/name&gt; instead
		/// of self-closing.
		/// </summary>
		public override void WriteFullEndElement ()
		{
			if (startTagOpen) {
				writer.Write ('>');
				startTagOpen = false;
			}
			WriteEndElement ();
		}

		public override void WriteStartAttribute (string prefix, string localName, string ns)
		{
			// The value that follows goes through WriteString with inAttribute set, which selects
			// attribute escaping.
			writer.Write (" " + (string.IsNullOrEmpty (prefix) ? localName : prefix + ":" + localName) + "=\"");
			inAttribute = true;
			state = WriteState.Attribute;
		}

		public override void WriteEndAttribute ()
		{
			writer.Write ('"');
			inAttribute = false;
			state = WriteState.Element;
		}

		public override void WriteString (string text)
		{
			if (string.IsNullOrEmpty (text))
				return;
			if (!inAttribute)
				BeginContent (true);
			var sb = new StringBuilder (text.Length);
			foreach (char c in text) {
				switch (c) {
				case '&': sb.Append ("&amp;"); break;
				case '<': sb.Append ("&lt;"); break;
				case '>': sb.Append ("&gt;"); break;
				// Inside attribute values, quotes would end the value and XML normalizes line
				// breaks and tabs to spaces, so they are escaped there but written as they are in
				// text. Carriage returns are escaped in both.
				case '"': sb.Append (inAttribute ? "&quot;" : "\""); break;
				case '\n': sb.Append (inAttribute ? "&#10;" : "\n"); break;
				case '\r': sb.Append ("&#13;"); break;
				case '\t': sb.Append (inAttribute ? "&#9;" : "\t"); break;
				default: sb.Append (c); break;
				}
			}
			writer.Write (sb.ToString ());
		}

		public override void WriteCData (string text)
		{
			BeginContent (true);
			writer.Write ("<![CDATA[" + text + "]]>");
		}

		public override void WriteComment (string text)
		{
			var parent = BeginContent (false);
			if (parent == null || !parent.HasText)
				NewLine (open.Count);
			writer.Write ("<!--" + text + "-->");
		}

		public override void WriteProcessingInstruction (string name, string text)
		{
			var parent = BeginContent (false);
			if (parent == null || !parent.HasText)
				NewLine (open.Count);
			writer.Write ("<?" + name + " " + text + "?>");
		}

		public override void WriteDocType (string name, string pubid, string sysid, string subset)
		{
			NewLine (0);
			writer.Write ("<!DOCTYPE " + name + (subset != null ? " [" + subset + "]" : "") + ">");
		}

		public override void WriteEntityRef (string name)
		{
			BeginContent (true);
			writer.Write ("&" + name + ";");
		}

		public override void WriteCharEntity (char ch)
		{
			if (!inAttribute)
				BeginContent (true);
			// Written as a hexadecimal character reference: 'é' gives &#xE9;.
			writer.Write ("&#x" + ((int) ch).ToString ("X") + ";");
		}

		public override void WriteSurrogateCharEntity (char lowChar, char highChar)
		{
			// Joins the pair high-then-low, the reverse of the parameter order, into one string.
			WriteString (new string (new [] { highChar, lowChar }));
		}

		public override void WriteWhitespace (string ws)
		{
			// Layout whitespace is the writer's own; whitespace given inside an element is its text.
			if (open.Count > 0)
				WriteString (ws);
		}

		public override void WriteChars (char[] buffer, int index, int count)
		{
			WriteString (new string (buffer, index, count));
		}

		public override void WriteRaw (char[] buffer, int index, int count)
		{
			WriteRaw (new string (buffer, index, count));
		}

		public override void WriteRaw (string data)
		{
			if (!inAttribute)
				BeginContent (true);
			writer.Write (data);
		}

		public override void WriteBase64 (byte[] buffer, int index, int count)
		{
			WriteString (Convert.ToBase64String (buffer, index, count));
		}

		public override string LookupPrefix (string ns)
		{
			// Only the empty namespace has a prefix, the empty one, so no namespace is declared or
			// resolved.
			return string.IsNullOrEmpty (ns) ? "" : null;
		}

		public override void Flush ()
		{
			writer.Flush ();
		}

		public override void Close ()
		{
			writer.Flush ();
			// Only flushes, so the TextWriter stays open after Close.
			state = WriteState.Closed;
		}

		// Closes a pending start tag and marks what the current element now holds.
		OpenElement BeginContent (bool text)
		{
			// Top-level content has no element to mark, and the null result tells callers to start
			// a new line.
			if (open.Count == 0)
				return null;
			var element = open.Peek ();
			if (startTagOpen) {
				writer.Write ('>');
				startTagOpen = false;
			}
			if (text)
				element.HasText = true;
			else
				element.HasChildren = true;
			state = WriteState.Content;
			return element;
		}

		void NewLine (int depth)
		{
			// No newline comes before the first output, so a document without a declaration begins
			// with its root tag.
			if (wroteAny)
				writer.Write ('\n');
			// Example: a child at depth 2 gets a newline and eight spaces.
			writer.Write (new string (' ', depth * 4));
			wroteAny = true;
		}
	}
}
