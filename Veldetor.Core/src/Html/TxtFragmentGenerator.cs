/*
 * Turns the fragment generator's calls into plain text through Raw instead of markup. Tags are
 * still pushed on and popped from the tag stack so that chapter depth and list nesting stay in
 * step with the calls. Chapter titles are underlined with '=', list items start with "- " and are
 * indented by nesting level, and links and pictures become bracketed text.
 */
using System.Drawing;

namespace Veldetor.Core.Html
{
    public class TxtFragmentGenerator : HtmlFragmentGenerator
    {
        /// <summary>
        /// List nesting depth: raised by StartBulletList and lowered when a tag named "ul" is
        /// closed.
        /// </summary>
        private int bulletIndex;

        public override void WriteCss()
        {
            
        }

        public override HtmlTag WriteTag(HtmlTag tag)
        {
            // The tag is returned without anything being written.
            return tag;
        }
        public override HtmlTag WriteTag(string tag, string html, bool indent)
        {
            HtmlTag t = new HtmlTag(tag, indent);
            // Only the content is written; the returned tag is never output.
            Raw(html);
            return t;
        }
        public override HtmlTag OpenTag(HtmlTag tag)
        {
            _tagStack.Push(tag);
            return tag;
        }
        public override HtmlTag CloseTag()
        {
            HtmlTag tag = _tagStack.Pop() as HtmlTag;
            if (tag is HtmlChapterTag)
            {
                // Mirrors the increments in StartChapter and StartBulletList so indentation and
                // depth unwind with the stack.
                _chapterDepth--;
            }
            if (tag.Tag == "ul")
            {
                bulletIndex--;
            }
            return tag;
        }

        public override HtmlTag StartPara()
        {
            Raw("\r\n\r\n");
            return new HtmlTag("p", false);
        }
        public override HtmlGenerator LineBreak()
        {
            return Raw("\r\n");
        }
        public override HtmlTag StartLink(string href)
        {
            Raw("[" + href + "]");
            return new HtmlTag("a", false);
        }
        public override HtmlTag StartChapter(string title)
        {
            _output.WriteLine();
            _chapterDepth++;
            Raw(title);
            LineBreak();
            // The title is underlined with '=' of the same length, e.g. "Intro" gets "=====".
            Raw(new string('=', title.Length));
            LineBreak();

            HtmlTag tag = new HtmlChapterTag(_chapterDepth, title);
            return OpenTag(tag);
        }
        public override HtmlGenerator Line()
        {
            return Raw(new string('-', 40)); ;
        }
        public override string Picture(Image img, PictureAlign align, string id, string subTitle, string href, string width, string height)
        {
            Raw("[" + subTitle + "]");
            // The image is not written; only its subtitle appears, and the empty return means no
            // markup.
            return "";
        }
        public override HtmlTag StartBulletList()
        {
            bulletIndex++;
            return base.StartBulletList();
        }
        public override HtmlTag StartNumberList()
        {
            // Numbered lists are rendered like bullet lists.
            return StartBulletList();
        }
        public override HtmlTag StartListItem()
        {
            LineBreak();
            // Two spaces per level beyond the first: depth 1 gives no indent and depth 3 gives
            // four spaces.
            Raw(new string(' ', (bulletIndex-1)*2));
            Raw("- ");
            return OpenTag("li", false);
        }

        public override HtmlTag StartHiddenText(string textToShow, string textToHide)
        {
            // The hidden text is written directly and textToShow is not used.
            Raw(textToHide);
            return OpenTag("div", false);
        }

        public override HtmlGenerator Enc(string text)
        {
            return Raw(text);
        }
        public override HtmlGenerator Formatted(string text)
        {
            return Raw(text);
        }
    }
}
