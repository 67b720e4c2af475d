/*
 * A tag that can only be written self-closing through the inherited WriteTag(tw), e.g. <br />;
 * writing content, a start tag or an end tag throws NotSupportedException.
 */
using System;

namespace Veldetor.Core.Html
{
    public class HtmlSingleTag : HtmlTag
    {
        public HtmlSingleTag(string tag)
            : base(tag, false)
        {
        }

        internal override void WriteTag(HtmlGenerator tw, string html)
        {
            throw new NotSupportedException("Single tags, cannot write content tags");
        }

        internal override void WriteStartTag(HtmlGenerator tw)
        {
            throw new NotSupportedException("Single tags, cannot write start tags");
        }

        internal override void WriteEndTag(HtmlGenerator w)
        {
            throw new NotSupportedException("Single tags, cannot write end tags");
        }
    }
}
