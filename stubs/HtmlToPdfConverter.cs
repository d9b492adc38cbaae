// Stand-in for EvoPdf's HTML to PDF converter, a renderer that is not rebuilt: only what MainWindow uses.
// It writes the page's text, with the tags taken out, into a plain one-page PDF.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace EvoPdf
{
    public enum PdfPageOrientation
    {
        Portrait
    }

    public class PdfPageSize
    {
        public static readonly PdfPageSize Letter = new PdfPageSize(612, 792);

        private PdfPageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class PdfDocumentOptions
    {
        public bool EmbedFonts { get; set; }
        public PdfPageSize PdfPageSize { get; set; } = PdfPageSize.Letter;
        public PdfPageOrientation PdfPageOrientation { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
        public bool SinglePage { get; set; }
    }

    public class HtmlToPdfConverter
    {
        public string LicenseKey { get; set; }
        public int ConversionDelay { get; set; }
        public int HtmlViewerWidth { get; set; }
        public int HtmlViewerZoom { get; set; }
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();

        /// <summary>
        /// Only PdfPageSize is used: the page shows tag-stripped text, not HTML rendered as in
        /// EvoPdf, and lines past the bottom are cut off.
        /// </summary>
        public void ConvertUrlToFile(string url, string outFile)
        {
            string html;
            using (var client = new WebClient())
            {
                html = client.DownloadString(url);
            }
            var size = PdfDocumentOptions.PdfPageSize;
            var content = new StringBuilder("BT /F1 10 Tf 12 TL 36 " + (size.Height - 36) + " Td\n");
            foreach (var line in Regex.Replace(html, "<[^>]*>", "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                content.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            }
            content.Append("ET");
            // Characters outside Latin-1 become '?'.
            var encoding = Encoding.GetEncoding(28591);
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + size.Width + " " + size.Height + "] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + encoding.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(encoding.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1 + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            var xref = encoding.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            offsets.ForEach(offset => pdf.Append(offset.ToString("D10") + " 00000 n \n"));
            pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            File.WriteAllBytes(outFile, encoding.GetBytes(pdf.ToString()));
        }
    }
}
