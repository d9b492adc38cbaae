// Stand-in for EvoPdf's PdfPrint, which drives a printer, a device that is not rebuilt: only what MainWindow uses.
// Print copies the PDF into a spool folder that stands in for the printer: <temp>/PdfPrint/<printer>/<document>.pdf.
using System.Drawing.Printing;
using System.IO;

namespace EvoPdf.PdfPrint
{
    public class PdfPrint
    {
        public string LicenseKey { get; set; }
        public string DocumentName { get; set; }
        public int Resolution { get; set; }
        public bool ShowStatusDialog { get; set; }
        public PageSettings DefaultPageSettings { get; } = new PageSettings();
        public PrinterSettings PrinterSettings { get; } = new PrinterSettings();

        public void Print(string pdfFile)
        {
            var folder = Path.Combine(Path.GetTempPath(), "PdfPrint", PrinterSettings.PrinterName);
            Directory.CreateDirectory(folder);
            File.Copy(pdfFile, Path.Combine(folder, DocumentName + ".pdf"), true);
        }
    }
}
