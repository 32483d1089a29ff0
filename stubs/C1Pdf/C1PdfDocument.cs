// Stand-in for the ComponentOne C1.C1Pdf library, which no registry here serves: only the members
// that AcreditacionWS calls, handing the drawing on to PDFsharp. Units are points (A4 is 595 x 842).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace C1.C1Pdf {

    public class DocumentInfo {
        public string Title { get; set; }
    }

    public class C1PdfDocument {
        private readonly PdfDocument m_document = new PdfDocument();
        private readonly PdfPage m_page;
        private XGraphics m_graphics;
        private PaperKind m_paperKind;

        static C1PdfDocument() {
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        public C1PdfDocument(PaperKind paperKind) {
            m_page = m_document.AddPage();
            PaperKind = paperKind;
        }

        public DocumentInfo DocumentInfo { get; } = new DocumentInfo();

        /// <summary>
        /// Size of the page: A4Rotated is landscape A4, anything else portrait A4.
        /// </summary>
        public PaperKind PaperKind {
            get { return m_paperKind; }
            set {
                m_paperKind = value;
                // ComponentOne sizes the page from the paper kind it is given. Here every kind
                // except A4Rotated gives portrait A4, Letter included.
                bool landscape = value == PaperKind.A4Rotated;
                m_page.Width = XUnit.FromPoint(landscape ? 842 : 595);
                m_page.Height = XUnit.FromPoint(landscape ? 595 : 842);
            }
        }

        private XGraphics Graphics {
            get { return m_graphics ?? (m_graphics = XGraphics.FromPdfPage(m_page)); }
        }

        public void DrawImage(Image image, RectangleF rc) {
            using (MemoryStream stream = new MemoryStream()) {
                image.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
                Graphics.DrawImage(XImage.FromStream(stream), rc.X, rc.Y, rc.Width, rc.Height);
            }
        }

        /// <summary>
        /// Draws RTF (reduced to its text) or plain text, wrapped inside rc.
        /// </summary>
        public void DrawStringRtf(string text, Font font, Brush brush, RectangleF rc) {
            // Only the bold and italic bits of the style carry over. The resolver then draws any
            // family in DejaVu Sans. Formatting inside the RTF, such as bold runs, fonts or
            // colours, is lost, whereas ComponentOne renders it.
            XFont xfont = new XFont(font.Name, font.SizeInPoints, (XFontStyleEx)(font.Style & (FontStyle.Bold | FontStyle.Italic)));
            SolidBrush solid = brush as SolidBrush;
            XBrush xbrush = new XSolidBrush(XColor.FromArgb(solid != null ? solid.Color.ToArgb() : Color.Black.ToArgb()));
            new XTextFormatter(Graphics).DrawString(RtfToText(text), xfont, xbrush, new XRect(rc.X, rc.Y, rc.Width, rc.Height));
        }

        public void Save(string fileName) {
            if (m_graphics != null) {
                m_graphics.Dispose();
                m_graphics = null;
            }
            m_document.Info.Title = DocumentInfo.Title ?? "";
            m_document.Save(fileName);
        }

        /// <summary>
        /// The text of an RTF string: groups such as the font table are dropped, control words too,
        /// \par and \line become line breaks, \'hh and \uN their characters. Plain text is returned as it is.
        /// </summary>
        private static string RtfToText(string rtf) {
            if (!rtf.TrimStart().StartsWith("{\\rtf")) {
                return rtf;
            }
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < rtf.Length; i++) {
                char c = rtf[i];
                if (c == '{' && IsSkippedGroup(rtf, i + 1)) {
                    for (int depth = 0; i < rtf.Length; i++) {
                        if (rtf[i] == '\\') i++;
                        else if (rtf[i] == '{') depth++;
                        else if (rtf[i] == '}' && --depth == 0) break;
                    }
                } else if (c == '\\' && i + 1 < rtf.Length) {
                    char next = rtf[++i];
                    if (next == '\'') {
                        text.Append(Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(rtf.Substring(i + 1, 2), 16) }));
                        i += 2;
                    } else if (next == '~') {
                        text.Append(' ');
                    } else if (!char.IsLetter(next)) {
                        if (next == '\\' || next == '{' || next == '}') text.Append(next);
                    } else {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                        string word = rtf.Substring(start, i - start);
                        int paramStart = i;
                        while (i < rtf.Length && (char.IsDigit(rtf[i]) || (rtf[i] == '-' && i == paramStart))) i++;
                        string param = rtf.Substring(paramStart, i - paramStart);
                        if (i >= rtf.Length || rtf[i] != ' ') i--;
                        if (word == "par" || word == "line") {
                            text.Append('\n');
                        } else if (word == "tab") {
                            text.Append('\t');
                        } else if (word == "u" && param != "") {
                            text.Append((char)(short)int.Parse(param));
                            if (i + 1 < rtf.Length && rtf[i + 1] == '\\' && i + 2 < rtf.Length && rtf[i + 2] == '\'') i += 4;
                            else i++;
                        }
                    }
                } else if (c != '{' && c != '}' && c != '\r' && c != '\n') {
                    text.Append(c);
                }
            }
            return text.ToString().Trim();
        }

        private static bool IsSkippedGroup(string rtf, int index) {
            foreach (string destination in new[] { "\\*", "\\fonttbl", "\\colortbl", "\\stylesheet", "\\info" }) {
                if (string.CompareOrdinal(rtf, index, destination, 0, destination.Length) == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// PDFsharp finds no system font on Linux: every family is drawn with DejaVu Sans (fonts-dejavu-core).
        /// </summary>
        private class DejaVuFontResolver : IFontResolver {
            /// <summary>
            /// Every requested family and face maps to the one DejaVu Sans file, with bold and
            /// italic simulated on it, so the typeface the caller names is never used.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
                return new FontResolverInfo("DejaVuSans", isBold, isItalic);
            }

            public byte[] GetFont(string faceName) {
                return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
            }
        }
    }
}
