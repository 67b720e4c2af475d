/*
 * Models one HTML element as a name, case-insensitive attributes and an indent flag, and writes it
 * to the generator's Output. It can be written as a self-closing tag, as a start tag, as an end
 * tag, or as start tag, raw content and end tag together. When Indent is true, the generator's
 * DoIndent runs before the tag. Subclasses override the writers to add headings or to forbid forms
 * that have no meaning for the element.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace Veldetor.Core.Html
{
    public class HtmlTag
    {
        private string _tag;
        private NameValueCollection _attribs;
        private bool _indent;

        public string Tag
        {
            get { return _tag; }
        }

        public HtmlTag(string tag, bool indent)
        {
            _tag = tag;
            _attribs = new NameValueCollection();
            _indent = indent;
        }

        public string this[string attrib]
        {
            get { return GetAttribute(attrib); }
            set { SetAttribute(attrib, value); }
        }

        public void SetAttribute(string attrib, string value)
        {
            // Names are lowercased with the invariant culture, so "Class" and "class" share one
            // entry; setting it again replaces the value.
            _attribs[attrib.ToLower(CultureInfo.InvariantCulture)] = value;
        }

        public string GetAttribute(string attrib)
        {
            // Returns null when the attribute was never set.
            return _attribs[attrib.ToLower(CultureInfo.InvariantCulture)];
        }

        internal virtual void WriteTag(HtmlGenerator tw)
        {
            if (Indent)
            {
                tw.DoIndent();
            }
            tw.Output.Write("<");
            tw.Output.Write(_tag);
            WriteAttributes(tw);
            // Self-closing form, e.g. <img src="a.png" />.
            tw.Output.Write(" />");
        }

        internal virtual void WriteTag(HtmlGenerator tw, string html)
        {
            // The content is written as given, without encoding.
            WriteStartTag(tw);
            tw.Output.Write(html);
            bool prev = Indent;
            // Indent is turned off for the end tag so it follows the content on the same line; the
            // previous value is then restored.
            Indent = false;
            WriteEndTag(tw);
            Indent = prev;
        }

        internal virtual void WriteStartTag(HtmlGenerator tw)
        {
            if (Indent)
            {
                tw.DoIndent();
            }

            tw.Output.Write("<");
            tw.Output.Write(_tag);
            WriteAttributes(tw);
            tw.Output.Write(">");
        }

        internal virtual void WriteEndTag(HtmlGenerator w)
        {
            if (Indent)
            {
                w.DoIndent();
            }
            w.Output.Write("</");
            w.Output.Write(_tag);
            w.Output.Write(">");
        }

        protected void WriteAttributes(HtmlGenerator tw)
        {
            // Writes each attribute in collection order as name="value", with the value encoded; a
            // null or empty value gives name="".
            foreach (string a in _attribs.AllKeys)
            {
                tw.Output.Write(" ");
                tw.Output.Write(a);
                tw.Output.Write("=\"");
                HtmlAttributeEncode(_attribs[a], tw.Output);
                tw.Output.Write("\"");
            }
        }

        public bool Indent
        {
            get
            {
                return _indent;
            }
            set
            {
                _indent = value;
            }
        }

        /// <summary>
        /// HtmlAttributeEncode Function to encode an attribute without encoding existing HTML entities
        /// </summary>
        /// <param name="attr">Attribute with which to write encoded attribute value to.</param>
        /// <param name="writer">A TextWriter to write encoded attribute value to </param>
        /// <returns>None</returns>
        public static void HtmlAttributeEncode(string attr, TextWriter writer)
        {
            // Null or empty input writes nothing.
            if (String.IsNullOrEmpty(attr)) { return; }

            foreach (char ch in attr)
            {
                // Only &, ', < and " are replaced, and other characters, including >, are written
                // as they are, e.g. a<b & "c" becomes a&lt;b &amp; &quot;c&quot;.
                switch (ch)
                {
                    case '&':
                        writer.Write("&amp;");
                        break;
                    case '\'':
                        writer.Write("&#39;");
                        break;
                    case '<':
                        writer.Write("&lt;");
                        break;
                    case '\"':
                        writer.Write("&quot;");
                        break;
                    default:
                        writer.Write(ch);
                        break;
                }
            }
        }

    }
}
