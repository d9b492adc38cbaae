/*
 * Runs a local WebSocket server that takes print requests, fetches the requested document over
 * HTTP or HTTPS, and sends it to a printer. Each incoming message is unwrapped twice from JSON
 * into a RequestDto. PrintNow then checks the address's content type and either downloads a PDF
 * directly or renders the page to PDF with EvoPdf, printing that one temp file. The fields url,
 * contentType, filePath and socket are shared across requests, so message handling is serialized
 * by printLock. Replies go back to the sender: "done" on success, or a JSON RequestDto of Type
 * "Error" carrying the exception message.
 */
using EvoPdf;
using EvoPdf.PdfPrint;
using Fleck;
using Newtonsoft.Json;
using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Drawing.Printing;
using System.Linq;


namespace JalvoZa
{
    public partial class MainWindow : Window
    {
        #region fields
        private string url;
        private IWebSocketConnection socket;
        private WebSocketServer server;
        private string contentType = "";
        /// <summary>
        /// Every request writes to this same path and overwrites the previous document, so two
        /// requests must not run PrintNow at once.
        /// </summary>
        private string filePath = @"C:/Windows/Temp/Syneno_Document_Print.pdf";
        private PdfPrint pdfPrint;
        private HtmlToPdfConverter htmlToPdfConverter;
        /// <summary>
        /// Held for the whole of OnMessage, so only one request at a time touches the shared fields
        /// and the temp file.
        /// </summary>
        private readonly object printLock = new object();
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            // The server starts from the constructor, so it listens as soon as the window is
            // created.
            WebSocketServer();
        }

        private void WebSocketServer()
        {
            try
            {
                server = new WebSocketServer("ws://127.0.0.1:8080");
                // Start's handler runs once for each new connection; socket always holds the most
                // recently connected client.
                server.Start(sckt =>
                {
                    socket = sckt;
                    sckt.OnOpen = () => OnOpen();
                    sckt.OnClose = () => OnClose();
                    sckt.OnMessage = message =>
                    {
                        lock (printLock)
                        {
                            // Reassigning inside the lock sends replies from OnMessage and
                            // PrintNow to the connection that sent this message, even if another
                            // client connected since.
                            socket = sckt;
                            OnMessage(message);
                        }
                    };
                });
            }
            catch (Exception e)
            {
                // Only errors thrown while creating or starting the server land here; errors from
                // individual messages are handled in OnMessage.
                MessageBox.Show(string.Format("An error occurred. {0}", e.Message), "Error");
            }
        }

        private void OnMessage(string message)
        {
            try
            {
                // The outer object is an envelope whose Data property is itself a JSON string; the
                // inner object supplies Url and Printer.
                var req = JsonConvert.DeserializeObject<RequestDto>(message);
                var value = JsonConvert.DeserializeObject<RequestDto>(req.Data);
                PrintNow(value.Url, value.Printer);
            }
            catch (Exception e)
            {
                // Any failure, such as bad JSON, a rejected address, or network or print errors
                // rethrown from PrintNow, is reported to the sender.
                socket.Send(JsonConvert.SerializeObject(new RequestDto { Type = "Error", Data = e.Message }));
            }
        }

        private void PrintNow(string url_path, string printer_name)
        {
            Uri documentUri;
            // Rejects relative addresses and every scheme other than http and https.
            if (!Uri.TryCreate(url_path, UriKind.Absolute, out documentUri)
                || (documentUri.Scheme != Uri.UriSchemeHttp && documentUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("Only http and https document addresses are supported.");
            }
            this.url = documentUri.AbsoluteUri;
            contentType = "";
            try
            {
                HttpWebRequest webrequest = WebRequest.Create(url) as HttpWebRequest;
                if (webrequest.Equals(string.Empty))
                {
                    socket.Send("No Request");
                }
                else
                {
                    // This request only reads the Content-Type header to choose between download
                    // and conversion; the response is disposed without reading its body.
                    HttpWebResponse webresponse = webrequest.GetResponse() as HttpWebResponse;
                    if (webresponse.Equals(string.Empty))
                    {
                        socket.Send("No response");
                    }
                    else
                    {
                        contentType = webresponse.ContentType;
                        webresponse.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // This is an exact string match, so a type carrying parameters, such as a charset
            // suffix, goes to HTML conversion.
            if (contentType.Equals("application/pdf"))
            {
                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadFile(url, filePath);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                htmlToPdfConverter = new HtmlToPdfConverter();
                htmlToPdfConverter.LicenseKey = "YOUR_EVOPDF_LICENSE_KEY";
                // Waits a delay of 2 before capture, then renders 800 pixels wide at 105% zoom
                // onto Letter portrait pages with zero margins, spanning as many pages as needed.
                htmlToPdfConverter.ConversionDelay = 2;
                htmlToPdfConverter.HtmlViewerWidth = 800;
                htmlToPdfConverter.PdfDocumentOptions.EmbedFonts = true;
                htmlToPdfConverter.HtmlViewerZoom = 105;
                htmlToPdfConverter.PdfDocumentOptions.PdfPageSize = PdfPageSize.Letter;
                htmlToPdfConverter.PdfDocumentOptions.PdfPageOrientation = EvoPdf.PdfPageOrientation.Portrait;
                htmlToPdfConverter.PdfDocumentOptions.LeftMargin = 0;
                htmlToPdfConverter.PdfDocumentOptions.RightMargin = 0;
                htmlToPdfConverter.PdfDocumentOptions.TopMargin = 0;
                htmlToPdfConverter.PdfDocumentOptions.BottomMargin = 0;
                htmlToPdfConverter.PdfDocumentOptions.SinglePage = false;
                htmlToPdfConverter.ConvertUrlToFile(url, filePath);
                htmlToPdfConverter = null;
            }

            if (filePath.Trim().Equals(string.Empty))
            {

            }
            else
            {
                pdfPrint = new PdfPrint();
                // System.Drawing.Printing margins are in hundredths of an inch, so 36 gives 0.36
                // inch on each side.
                pdfPrint.DefaultPageSettings.Margins = new Margins(36, 36, 36, 36);
                pdfPrint.LicenseKey = "YOUR_EVOPDF_LICENSE_KEY";
                pdfPrint.DocumentName = "Syneno_Document_Print";
                pdfPrint.Resolution = 300;
                pdfPrint.ShowStatusDialog = false;
                // Case-insensitive substring match where the first installed printer containing
                // printer_name wins, so "laser" matches "Office LaserJet". An empty name matches
                // the first printer, and with no match the default printer setting is kept.
                var matchingPrinter = PrinterSettings.InstalledPrinters.Cast<string>()
                    .FirstOrDefault(p => p.ToLower().Contains(printer_name.ToLower()));
                if (matchingPrinter != null)
                {
                    pdfPrint.PrinterSettings.PrinterName = matchingPrinter;
                }

                try
                {
                    pdfPrint.Print(filePath);
                    // Sent only after Print returns without throwing.
                    socket.Send("done");
                    pdfPrint = null;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        #region Server Methods

        /// <summary>
        /// Open and close events are accepted but take no action.
        /// </summary>
        private void OnClose()
        {
            try
            {
            }
            catch (Exception)
            {
                return;
            }
        }

        private void OnOpen()
        {
            try
            {
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion Server Methods

    }

}
