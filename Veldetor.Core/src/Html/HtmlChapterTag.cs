/*
 * A paragraph tag that first writes an h heading for its depth and title, e.g. depth 2 gives
 * <h2>title</h2> then <p>.
 */
namespace Veldetor.Core.Html
{
    public class HtmlChapterTag : HtmlTag
    {
        private int _depth;
        private string _title;

        public HtmlChapterTag( int depth, string title)
            : base("p", true)
        {
            _depth = depth;
            _title = title;
        }

        internal override void WriteStartTag(HtmlGenerator tw)
        {
            new HtmlTag("h" + _depth.ToString(), true).WriteTag(tw, _title);
            base.WriteStartTag(tw);
        }
    }
}
