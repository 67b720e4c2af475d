/*
 * Streams an HTML page to a TextWriter or to a UTF-8 file as calls arrive. Construction writes the
 * configured page head, a head element holding the embedded stylesheet and an optional title, and
 * then opens body. Open elements are kept on a stack of HtmlTag objects: the Open and Start
 * methods push a tag, CloseTag pops it and writes its end tag, and the stack depth also sets the
 * indentation. Helpers for paragraphs, links, lists, tables, images and collapsible text pair
 * their own opens and closes. Close ends every tag still open, writes the configured tail and
 * closes the writer.
 */
using System;
using System.IO;
using System.Security;
using System.Collections;
using System.Reflection;
using System.Text;

namespace Veldetor.Core.Html {
    public class HtmlGenerator : System.IDisposable {
        public HtmlGenerator(TextWriter output) : this(output, false) { }
        /// <summary>
        /// Indent is set before InitStream so the head section already uses it, and the stack must
        /// exist before InitStream runs, because InitStream opens tags.
        /// </summary>
        public HtmlGenerator(TextWriter output, bool indent) {
            this.Indent = indent;
            Initialize();
            _tagStack = new Stack();
            // No title is passed, so a caller-supplied writer gets a head with only the
            // stylesheet.
            InitStream(output, null);
        }

        public HtmlGenerator(string localFileName, string pageTitle) : this(localFileName, pageTitle, false) { }
        public HtmlGenerator(string localFileName, string pageTitle, bool indent) {
            this.Indent = indent;
            Initialize();
            // A relative name resolves under the configured output folder, so "a.html" with folder
            // "out" becomes Path.Combine("out", "a.html"); a rooted name is used as given.
            string fileName = Path.IsPathRooted(localFileName) ? localFileName : Path.Combine(HtmlGeneratorSettings.Instance.OutputFolder, localFileName);
            _fullFileName = fileName;
            _tagStack = new Stack();
            // An existing file is overwritten, since append is false.
            InitStream(new StreamWriter(fileName, false, System.Text.Encoding.UTF8), pageTitle);
        }

        public HtmlGenerator(string localFileName) : this(localFileName, null, false) { }


        public bool Indent {
            get { return _indent; }
            set { _indent = value; }
        }

        /// <summary>
        /// When Indent is on, starts a new line and indents two spaces per open tag, so the next
        /// output after three open tags begins after six spaces; when Indent is off, nothing is
        /// written.
        /// </summary>
        internal void DoIndent() {
            if (!this.Indent) return;
            _output.WriteLine();
            if (OpenTagCount() > 0)
                _output.Write(new string(' ', OpenTagCount()*2));
        }


        /// <summary>
        /// Order matters here: head is opened before WriteCss so the style element nests inside it,
        /// head is closed before body opens, and body stays on the stack for Close to end.
        /// </summary>
        protected virtual void InitStream(TextWriter output, string pageTitle) {
            _output = output;
            _output.WriteLine(HtmlGeneratorSettings.Instance.HtmlHead);
            OpenTag("head", true);
            WriteCss();
            if (pageTitle != null) {
                DoIndent();
                OpenTag("title", false);
                Enc(pageTitle);
                CloseTag();
            }
            CloseTag();
            OpenTag("body", true);
        }

        /// <summary>
        /// The style tag is closed by reference, so any tags left open inside it are closed too.
        /// The stylesheet resource must be embedded, because GetManifestResourceStream returns null
        /// for a missing name.
        /// </summary>
        public virtual void WriteCss() {
            HtmlTag style = new HtmlTag("style", true);
            OpenTag(style);
            using (Stream s = GetCssContent()) WriteRaw(s);
            CloseTag(style);
        }
        public string FullFileName { get { return _fullFileName; } }
        /// <summary>
        /// Open tags, innermost on top; its Count is the indentation depth.
        /// </summary>
        internal Stack _tagStack;
        /// <summary>
        /// Number of open chapter tags: StartChapter increments it and CloseTag decrements it when
        /// it pops an HtmlChapterTag.
        /// </summary>
        internal int _chapterDepth;

        /// <summary>
        /// Becomes null after Close, which then skips its work on any later call.
        /// </summary>
        internal TextWriter _output;
        private string _fullFileName;
        /// <summary>
        /// Numbers the show/hide id pairs, so each StartHiddenText call on this generator gets
        /// distinct ids.
        /// </summary>
        private int _hiddenTextCounter;
        private bool _indent;

        /// <summary>
        /// Runs in every constructor before the writer is created, so the output and image folders
        /// exist before a relative file or a picture is written there.
        /// </summary>
        public virtual void Initialize() {
            if (!Directory.Exists(HtmlGeneratorSettings.Instance.OutputFolder))
                Directory.CreateDirectory(HtmlGeneratorSettings.Instance.OutputFolder);
            if (!Directory.Exists(HtmlGeneratorSettings.Instance.ImageFolderLocal))
                Directory.CreateDirectory(HtmlGeneratorSettings.Instance.ImageFolderLocal);
        }

        public static Stream GetCssContent() {
            // The stylesheet is the embedded resource named after this type plus ".css", e.g.
            // "Veldetor.Core.Html.HtmlGenerator.css".
            string resName = typeof (HtmlGenerator).FullName + ".css";
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
        }

        /// <summary>
        /// Null or empty text writes nothing; returns this so calls can be chained.
        /// </summary>
        public HtmlGenerator WriteRaw(string text) {
            if (text == null || text.Length == 0) return this;
            _output.Write(text);
            return this;
        }

        /// <summary>
        /// Copies the whole stream in chunks of up to 8192 characters until Read returns 0. The
        /// reader is not disposed, so closing the stream is left to the caller, as WriteCss does
        /// with using.
        /// </summary>
        public HtmlGenerator WriteRaw(Stream s) {
            char[] buffer = new char[8192];
            int n;
            // The stream's bytes are read as UTF-8 text (the stylesheet's), whatever the writer's
            // own encoding; the reader keeps a character that spans two chunks whole.
            StreamReader reader = new StreamReader(s, System.Text.Encoding.UTF8);
            while ((n = reader.Read(buffer, 0, buffer.Length)) > 0) {
                _output.Write(buffer, 0, n);
            }
            return this;
        }

        public HtmlGenerator Raw(string text) {
            if (text == null || text.Length == 0) return this;
            _output.Write(text);
            return this;
        }

        /// <summary>
        /// Unlike Enc, this also turns newlines into &lt;br /&gt; and pairs of spaces into
        /// &amp;nbsp; through Format.
        /// </summary>
        public HtmlGenerator WriteHtmlEncoded(string text) {
            if (text == null || text.Length == 0) return this;
            Raw(Format(text));
            return this;
        }

        /// <summary>
        /// Encodes straight into the writer with no newline or space handling.
        /// </summary>
        public virtual HtmlGenerator Enc(string text) {
            if (text == null || text.Length == 0) return this;
            HtmlEncode(text, _output);
            return this;
        }

        public virtual HtmlGenerator Formatted(string text) {
            if (text == null || text.Length == 0) return this;
            Raw(Format(text));
            return this;
        }

        public static string Format(string text) {
            if (text == null || text.Length == 0) return string.Empty;
            // Encoding comes first so the inserted <br /> is not escaped. Each pair of spaces
            // becomes one &nbsp;, so "a  b\nc" gives "a&nbsp;b<br />\nc", and three spaces give
            // "&nbsp; ".
            return HtmlEncode(text).Replace("\n", "<br />\n").Replace("  ", "&nbsp;");
        }

        /// <summary>
        /// Closes the open tags innermost first, including body, then writes the tail and closes
        /// the writer. Any exception in this sequence is discarded, and SuppressFinalize runs in
        /// every case.
        /// </summary>
        public virtual void Close() {
            try {
                if (_output != null) {
                    while (OpenTagCount() > 0)
                        CloseTag();
                    WriteHtmlTail();
                    _output.Close();
                    _output = null;
                }
            }
            catch {
            }
            finally {
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void WriteHtmlTail() {
            _output.WriteLine(HtmlGeneratorSettings.Instance.HtmlTail);
        }

        /// <summary>
        /// Runs Close for a generator that was never closed or disposed.
        /// </summary>
        ~HtmlGenerator() {
            Close();
        }
        void IDisposable.Dispose() {
            Close();
        }


        public virtual HtmlTag WriteTag(HtmlTag tag) {
            tag.WriteTag(this);
            return tag;
        }

        public HtmlTag WriteTag(HtmlTag tag, string html) {
            tag.WriteTag(this, html);
            return tag;
        }

        public virtual HtmlTag WriteTag(string tag, string html, bool indent) {
            HtmlTag t = new HtmlTag(tag, indent);
            t.WriteTag(this, html);
            return t;
        }

        /// <summary>
        /// The tag is pushed only after its start tag is written, so OpenTagCount during that write
        /// does not count the tag itself.
        /// </summary>
        public virtual HtmlTag OpenTag(HtmlTag tag) {
            tag.WriteStartTag(this);
            _tagStack.Push(tag);
            return tag;
        }

        public HtmlTag OpenTag(string tagName, bool indent) {
            return OpenTag(new HtmlTag(tagName, indent));
        }

        public int OpenTagCount() {
            return _tagStack.Count;
        }

        /// <summary>
        /// Pops and ends the innermost tag; on an empty stack Stack.Pop throws
        /// InvalidOperationException.
        /// </summary>
        public virtual HtmlTag CloseTag() {
            HtmlTag tag = _tagStack.Pop() as HtmlTag;
            tag.WriteEndTag(this);
            if (tag is HtmlChapterTag)
                _chapterDepth--;
            return tag;
        }

        /// <summary>
        /// Closes every tag down to and including the given one; if it is not open, nothing is
        /// written. With body, table, tr, td open, CloseTag(table) writes the end tags of td, tr
        /// and table in that order.
        /// </summary>
        public void CloseTag(HtmlTag tag) {
            if (_tagStack.Contains(tag))
                while (CloseTag() != tag)
                    ;
        }

        /// <summary>
        /// Same unwinding for any object; Contains matches using Equals.
        /// </summary>
        public void CloseTag(object o) {
            if (_tagStack.Contains(o))
                while (CloseTag() != o)
                    ;
        }

        /// <summary>
        /// Writes a blank line first and leaves the paragraph open for the caller to close.
        /// </summary>
        public virtual HtmlTag StartPara() {
            _output.WriteLine();
            return OpenTag("p", true);
        }

        public virtual HtmlGenerator LineBreak() {
            WriteTag(new HtmlSingleTag("br"));
            _output.WriteLine();
            return this;
        }

        public virtual HtmlTag StartLink(string href) {
            HtmlTag l = new HtmlTag("a", false);
            l["href"] = href;
            return OpenTag(l);
        }

        /// <summary>
        /// The link text goes through Format, and the plain CloseTag ends the a tag opened just
        /// before it.
        /// </summary>
        public HtmlGenerator Link(string href, string text) {
            StartLink(href);
            WriteHtmlEncoded(text);
            CloseTag();
            return this;
        }

        /// <summary>
        /// The depth is raised before the tag is built, so a top-level chapter gets 1 and a chapter
        /// opened inside it gets 2.
        /// </summary>
        public virtual HtmlTag StartChapter(string title) {
            _output.WriteLine();
            _chapterDepth++;
            HtmlChapterTag cs = new HtmlChapterTag(_chapterDepth, title);
            OpenTag(cs);
            return cs;
        }

        public virtual HtmlGenerator Line() {
            WriteTag(new HtmlSingleTag("hr"));
            return this;
        }

        /// <summary>
        /// Saves the image as PNG under the local image folder, takes its file name and URL from
        /// id, and returns the URL. An alt is added only for a non-empty subTitle, width and height
        /// only when non-null, and align only when it is not Default; with an href, the image is
        /// wrapped in a link and given border 0.
        /// </summary>
        public virtual string Picture(System.Drawing.Image img, PictureAlign align, string id, string subTitle, string href,
                                      string width, string height) {
            string fileName = Path.ChangeExtension(Path.Combine(HtmlGeneratorSettings.Instance.ImageFolderLocal, id), ".png");
            string url = HtmlGeneratorSettings.Instance.ImageFolder + "/" + id + ".png";
            img.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
            HtmlTag t = new HtmlSingleTag("img");
            t["src"] = url;
            if (subTitle != null && subTitle.Length > 0)
                t["alt"] = subTitle;
            if (align != PictureAlign.Default)
                t["align"] = align.ToString();
            if (width != null)
                t["width"] = width;
            if (height != null)
                t["height"] = height;
            if (href == null || href.Length == 0) {
                WriteTag(t);
            }
            else {
                StartLink(href);
                t["border"] = "0";
                WriteTag(t);
                CloseTag();
            }
            return url;
        }


        public string Picture(System.Drawing.Image img, PictureAlign align, string id, string subTitle, string href) {
            return Picture(img, align, id, subTitle, href, null, null);
        }

        public string Picture(System.Drawing.Image img, PictureAlign align, string id) {
            return Picture(img, align, id, null, null, null, null);
        }

        /// <summary>
        /// The table is left open and returned so the caller can add rows and end it with
        /// CloseTag(table). Header strings become th cells, and each data array becomes a closed
        /// row through TableRow.
        /// </summary>
        public HtmlTag StartTable(string width, int border, string[] header, string[][] data) {
            HtmlTag table = new HtmlTag("table", true);
            if (width != null && width.Length > 0)
                table["width"] = width;
            table["border"] = border.ToString();
            OpenTag(table);
            if (header != null) {
                OpenTag("tr", true);
                foreach (string s in header)
                    WriteTag("th", s, false);
                CloseTag();
            }
            if (data != null) {
                foreach (string[] row in data)
                    TableRow(row);
            }
            return table;
        }

        /// <summary>
        /// An empty width means no width attribute is written.
        /// </summary>
        public HtmlTag StartTable(int border) {
            return StartTable("", border, null, null);
        }

        /// <summary>
        /// Closing by reference also ends any row or cell left open inside the table.
        /// </summary>
        public void Table(string width, int border, string[] header, string[][] data) {
            HtmlTag t = StartTable(width, border, header, data);
            CloseTag(t);
        }

        /// <summary>
        /// Each string becomes a closed td cell, and the row stays open for the caller.
        /// </summary>
        public HtmlTag StartRow(params string[] data) {
            HtmlTag t = StartRow();
            if (data != null) {
                foreach (string s in data)
                    TableCell(s, null);
            }
            return t;
        }

        public HtmlTag StartRow() {
            return OpenTag("tr", true);
        }

        public void TableRow(params string[] data) {
            HtmlTag t = StartRow(data);
            CloseTag(t);
        }

        public HtmlTag StartCell(string data, string bgcolor = null) {
            HtmlTag t = StartCell(bgcolor);
            // Cell text is HTML-encoded and gets line breaks and &nbsp; from Format.
            WriteHtmlEncoded(data);
            return t;
        }

        /// <summary>
        /// Cells are always top-aligned; a bgcolor is set only when given, and a failure while
        /// setting it is ignored, so the cell still opens.
        /// </summary>
        public HtmlTag StartCell(string bgcolor = null) {
            HtmlTag t = new HtmlTag("td", false);
            t.SetAttribute("valign", "top");
            if (bgcolor != null)
            {
                try {
                    t.SetAttribute("bgcolor", bgcolor);
                }
                catch { }
            }
            OpenTag(t);
            return t;
        }

        public void TableCell(string data, string bgcolor = null) {
            HtmlTag t = StartCell(data, bgcolor);
            CloseTag(t);
        }

        public HtmlTag StartSmall() {
            return OpenTag("small", false);
        }

        /// <summary>
        /// Text is encoded without Format, so newlines and spaces are not converted.
        /// </summary>
        public HtmlGenerator Small(string text) {
            StartSmall();
            Enc(text);
            CloseTag();
            return this;
        }

        public HtmlTag StartBig() {
            return OpenTag("large", false);
        }

        public HtmlTag StartIndent() {
            return OpenTag("blockquote", true);
        }

        public HtmlGenerator Big(string text) {
            StartBig();
            Enc(text);
            CloseTag();
            return this;
        }

        public HtmlTag StartBold() {
            return OpenTag("strong", false);
        }

        /// <summary>
        /// The text is passed to WriteTag as html.
        /// </summary>
        public HtmlGenerator Bold(string html) {
            WriteTag("strong", html, false);
            return this;
        }

        public HtmlTag StartItalic() {
            return OpenTag("i", false);
        }

        public HtmlGenerator Italic(string html) {
            WriteTag("i", html, false);
            return this;
        }

        public virtual HtmlTag StartBulletList() {
            return OpenTag("ul", true);
        }

        public virtual HtmlTag StartNumberList() {
            return OpenTag("ol", true);
        }
        public virtual HtmlTag StartListItem() {
            return OpenTag("li", false);
        }

        /// <summary>
        /// The item text is encoded without Format, and the li is closed before returning.
        /// </summary>
        public HtmlGenerator ListItem(string text) {
            StartListItem();
            Enc(text);
            CloseTag();
            return this;
        }

        /// <summary>
        /// Each item becomes a closed li, and the list is closed before returning.
        /// </summary>
        public HtmlGenerator BulletList(params string[] items) {
            StartBulletList();
            foreach (string s in items)
                ListItem(s);
            CloseTag();
            return this;
        }

        public HtmlGenerator NumberedList(params string[] items) {
            StartNumberList();
            foreach (string s in items)
                ListItem(s);
            CloseTag();
            return this;
        }

        /// <summary>
        /// Writes a link showing textToShow; clicking it hides the link and shows a hidden div.
        /// Inside that div is a link showing textToHide, which reverses the swap. The third call
        /// uses the ids show3 and hide3.
        /// </summary>
        public virtual HtmlTag StartHiddenText(string textToShow, string textToHide) {
            _hiddenTextCounter++;
            string idShow = "show" + _hiddenTextCounter;
            string idHide = "hide" + _hiddenTextCounter;
            HtmlTag ts = new HtmlTag("a", false);
            ts.SetAttribute("id", idShow);
            ts.SetAttribute("href", "#");
            ts.SetAttribute("onclick", "document.all('" + idShow + "').style.display = 'none'; document.all('" + idHide +
                                       "').style.display = ''; return false;");
            OpenTag(ts);
            Small(textToShow);
            CloseTag();
            ts = new HtmlTag("div", true);
            ts.SetAttribute("style", "display:none");
            ts.SetAttribute("id", idHide);
            HtmlTag th = new HtmlTag("a", false);
            th.SetAttribute("href", "#");
            th.SetAttribute("onclick", "document.all('" + idShow + "').style.display = ''; document.all('" + idHide +
                                       "').style.display = 'none'; return false;");
            OpenTag(ts);
            OpenTag(th);
            Small(textToHide);
            // This ends only the inner link, so the div is returned still open: content written
            // next goes inside it, and the caller ends it with CloseTag on the returned tag.
            CloseTag();
            return ts;
        }

        /// <summary>
        /// Null once Close has run.
        /// </summary>
        internal TextWriter Output { get { return _output; } }
        private static string HtmlEncode(string s) { return System.Net.WebUtility.HtmlEncode(s); }
        private static void HtmlEncode(string s, TextWriter output) { System.Net.WebUtility.HtmlEncode(s, output); }
    }
}
