/*
 * Turns an XML data file into a PDF by running an XSLT stylesheet over it, gzip-compressing the FO
 * output and posting it as a chunked stream to a remote PDF service, then saving the returned
 * bytes to disk. GeneratePdf hands off to GeneratePdfStreaming, which retries the whole request.
 * On each attempt a PushStreamContent holds back StreamTransformAndCompress and TransformXmlToFO
 * until HttpClient starts writing the request body, so the FO document is written straight onto
 * the network stream rather than held in memory. All callers share one static HttpClient, set up
 * once in the static constructor, and one cached client-instance header value.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Xsl;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// Instances hold no state; everything shared lives in static fields, so separate instances
    /// reuse the same HttpClient and the same client instance value.
    /// </summary>
    public class PdfServiceClient
    {
        private static readonly SupportLibrary.Logging.ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(PdfServiceClient));
        /// <summary>
        /// Built once in the static constructor and reused for every request; it carries the API
        /// key header and the base address, so request paths below are relative.
        /// </summary>
        private static readonly HttpClient _httpClient;

        // Cached client instance (kunde_navn from database, or machine name fallback) - retrieved once per application lifetime
        private static string _clientInstance;
        /// <summary>
        /// Guards the first assignment of _clientInstance so that concurrent first callers run the
        /// database lookup once.
        /// </summary>
        private static readonly object _clientInstanceLock = new object();

        /// <summary>
        /// Runs once, on first use of the class. An exception thrown here, such as the missing-key
        /// error or a FormatException from a non-numeric timeout, surfaces as a
        /// TypeInitializationException and leaves the class unusable for the rest of the
        /// application domain.
        /// </summary>
        static PdfServiceClient()
        {
            // Configuration for Linux ibex-service
            var baseUrl = ConfigurationManager.AppSettings["IbexServiceUrl"] ?? "http://localhost:5050";
            var apiKey = ConfigurationManager.AppSettings["IbexServiceApiKey"];
            // Defaults to 600 seconds; HttpClient.Timeout spans the whole PostAsync call,
            // including the time spent transforming and uploading the body.
            var timeoutSeconds = int.Parse(ConfigurationManager.AppSettings["IbexServiceTimeoutSeconds"] ?? "600");

            if (string.IsNullOrEmpty(apiKey))
            {
                throw new ConfigurationErrorsException("IbexServiceApiKey is not configured");
            }

            // Configure HttpClientHandler for streaming
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false
            };

            // With AllowAutoRedirect off on the handler, a 3xx reply is not followed; it comes
            // back as a non-success status, which HandleServiceError turns into an exception.
            _httpClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };

            // Add API key to all requests
            _httpClient.DefaultRequestHeaders.Add("X-API-Key", apiKey);
            // Set as a default header, so every request from this client is sent chunked, which
            // fits PushStreamContent reporting no length.
            _httpClient.DefaultRequestHeaders.TransferEncodingChunked = true; // Enable chunked encoding for streams
        }

        /// <summary>
        /// Returns the percent-encoded client name for the X-Client-Instance header, computed on
        /// the first call and cached for the process. The kunde_navn system value is used when it
        /// is non-empty. Otherwise, or if the lookup throws, the machine name is used, and that
        /// fallback is cached too, so a failed first lookup is not retried. Example: a name of
        /// "Nord Vest" is sent as "Nord%20Vest".
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Static call made from reports that don't pass in a transactino. Should be safe to call HentWtSystemVerdi")]
        private static string GetClientInstance()
        {
            // Unlocked fast path; once the field is assigned, callers return without taking the
            // lock.
            if (_clientInstance == null)
            {
                lock (_clientInstanceLock)
                {
                    // Checked again inside the lock because another thread may have filled the
                    // field while this one waited.
                    if (_clientInstance == null)
                    {
                        try
                        {
                            var grunndataService = new GrunndataService();
                            var kundeNavn = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.kunde_navn);
                            var clientIdentifier = !string.IsNullOrEmpty(kundeNavn)
                                ? kundeNavn
                                : Environment.MachineName;
                            // URL-encode the client instance to handle Norwegian characters and spaces in HTTP headers
                            _clientInstance = Uri.EscapeDataString(clientIdentifier);
                            Log.Debug($"Client instance set to: {clientIdentifier} (encoded: {_clientInstance})");
                        }
                        catch (Exception ex)
                        {
                            Log.Debug($"Could not retrieve kunde_navn, using machine name: {ex.Message}");
                            _clientInstance = Uri.EscapeDataString(Environment.MachineName);
                        }
                    }
                }
            }
            return _clientInstance;
        }

        /// <summary>
        /// Generate PDF with streaming-based transformation and API calls
        /// Pipeline: XML file → XslCompiledTransform → GZipStream → HttpContent → IBEX API
        /// </summary>
        public void GeneratePdf(string xmlFile, string xslFile, string pdfFile, RapportTypeEnum reportType)
        {
            // FileInfo is used only to log the input size; reading Length throws
            // FileNotFoundException if the XML file is absent, before any request is made.
            var xmlSize = new FileInfo(xmlFile);
            Log.Info($"Generating PDF via streaming: XML={xmlSize.Length:N0} bytes, Type={reportType}");

            GeneratePdfStreaming(xmlFile, xslFile, pdfFile, reportType);
        }

        /// <summary>
        /// Streaming-based PDF generation - transforms XML to FO and streams directly to API
        /// </summary>
        private void GeneratePdfStreaming(string xmlFile, string xslFile, string pdfFile, RapportTypeEnum reportType)
        {
            // This is a count of attempts, not of extra retries: the default 3 means at most three
            // requests. A value of 0 or less skips the loop, so the method returns without
            // contacting the service or writing a file.
            var maxRetries = int.Parse(ConfigurationManager.AppSettings["IbexServiceMaxRetries"] ?? "3");
            // Taken once before the loop, so the logged duration includes failed attempts and the
            // sleeps between them.
            var attemptStart = DateTime.UtcNow;

            // The loop ends either through break on success or through the throw in the catch
            // block on the last attempt; HandleServiceError returns normally only when another
            // pass should follow.
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                // Each pass builds new content because the body is produced by re-reading and
                // re-transforming the files, and a content object that has already been sent
                // cannot supply its body again.
                try
                {
                    // Create push stream content that transforms XML lazily
                    var pushContent = new PushStreamContent(
                        (Stream outputStream, HttpContent httpContent, TransportContext transportContext) =>
                        {
                            // Runs on a thread-pool task started by PushStreamContent while
                            // PostAsync is sending. Rethrowing faults that task, so PostAsync
                            // throws and the outer catch counts it as a failed attempt.
                            try
                            {
                                // This delegate is invoked when HTTP client starts consuming the stream
                                StreamTransformAndCompress(xmlFile, xslFile, outputStream, reportType);
                                // By this point the gzip stream has been disposed inside
                                // StreamTransformAndCompress, so its trailer is already in
                                // outputStream.
                                outputStream.Flush();
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Stream transform failed: {ex.Message}", ex);
                                throw;
                            }
                        },
                        "application/x-xslfo+xml"
                    );

                    // Set content encoding header for gzip
                    pushContent.Headers.ContentEncoding.Add("gzip");

                    // Add client instance header for multi-tenant support
                    var clientInstance = GetClientInstance();
                    pushContent.Headers.Add("X-Client-Instance", clientInstance);

                    // POST to streaming endpoint
                    var url = $"/api/pdf/generate-from-fo?reportType={reportType}";

                    // Blocks the calling thread until the response arrives; ConfigureAwait(false)
                    // keeps the awaited work off the caller's synchronization context, which
                    // avoids a deadlock when one is present.
                    var response = _httpClient.PostAsync(url, pushContent).ConfigureAwait(false).GetAwaiter().GetResult();

                    if (response.IsSuccessStatusCode)
                    {
                        // Download PDF atomically (to temp file first)
                        var tempPdfFile = pdfFile + ".tmp";
                        // bytesWritten becomes the logged PDF size; lastLoggedBytes marks where
                        // the last progress message was written.
                        long bytesWritten = 0;
                        long lastLoggedBytes = 0;

                        using (var responseStream = response.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                        using (var fileStream = new FileStream(tempPdfFile, FileMode.Create, FileAccess.Write, FileShare.None, 262144)) // 256KB buffer
                        {
                            var buffer = new byte[262144]; // 256KB chunks
                            int bytesRead;

                            // Read returns 0 only at the end of the response body, which ends the
                            // copy.
                            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                                bytesWritten += bytesRead;

                                // Log progress every 100MB
                                if (bytesWritten - lastLoggedBytes >= 100 * 1024 * 1024)
                                {
                                    // A message is written each time at least 104,857,600 bytes
                                    // have arrived since the last one, in whole megabytes:
                                    // 262,144,000 bytes logs as 250MB.
                                    Log.Debug($"PDF download progress: {bytesWritten / (1024*1024)}MB for {reportType}");
                                    lastLoggedBytes = bytesWritten;
                                }
                            }
                        }

                        // Atomic: rename temp to final
                        if (File.Exists(pdfFile))
                            File.Delete(pdfFile);
                        // File.Move throws when the target exists, hence the delete above; between
                        // the two calls there is no file at pdfFile.
                        File.Move(tempPdfFile, pdfFile);

                        var duration = DateTime.UtcNow - attemptStart;
                        Log.Info($"PDF generated: Type={reportType}, Size={bytesWritten:N0} bytes, Duration={duration.TotalSeconds:F1}s");
                        break; // Success
                    }
                    else
                    {
                        // For a status worth retrying it sleeps and returns. Otherwise it throws,
                        // and the catch below handles that exception like any other, retrying it
                        // unless this was the last attempt.
                        HandleServiceError(response, attempt, maxRetries, reportType);
                    }
                }
                catch (Exception ex)
                {
                    // Clean up temp file on failure
                    var tempPdfFile = pdfFile + ".tmp";
                    // Covers a failure part-way through the download; a later attempt would
                    // recreate the temp file with FileMode.Create in any case.
                    if (File.Exists(tempPdfFile))
                    {
                        // A failed delete is ignored so that the original exception is the one
                        // that gets retried or reported.
                        try { File.Delete(tempPdfFile); } catch { }
                    }

                    // On the last attempt the failure is wrapped with the attempt count; ex may
                    // itself be the InvalidOperationException from HandleServiceError.
                    if (attempt == maxRetries - 1)
                    {
                        throw new InvalidOperationException($"Streaming failed for {reportType} after {maxRetries} attempts: {ex.Message}", ex);
                    }

                    Log.Warn($"Attempt {attempt + 1} failed for {reportType}: {ex.Message}. Retrying...");
                    // Exponential back-off of 2^attempt seconds: 1 s after the first attempt, 2 s
                    // after the second, 4 s after the third.
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Pow(2, attempt)));
                }
            }
        }

        /// <summary>
        /// Stream transform XML to FO and compress in real-time
        /// Pipeline: XmlReader → XslCompiledTransform → GZipStream → API
        /// </summary>
        private void StreamTransformAndCompress(string xmlFile, string xslFile, Stream outputStream, RapportTypeEnum reportType)
        {
            // Start time for the transform log line; since this runs inside the request, the
            // figure also includes time spent waiting on the network.
            var bufferFlushStart = DateTime.UtcNow;
            long bytesWritten = 0;
            long lastLoggedBytes = 0;
            const long logInterval = 100 * 1024 * 1024; // Log every 100MB

            // Errors are logged here and rethrown, then logged again by the delegate in
            // GeneratePdfStreaming, and they fail the current attempt.
            try
            {
                // Wrap output with GZipStream for transparent compression
                using (var gzipStream = new GZipStream(outputStream, CompressionLevel.Optimal, leaveOpen: true))
                {
                    // leaveOpen keeps the HTTP request stream open after the gzip stream is
                    // disposed. Disposing gzipStream at the end of its using block writes the gzip
                    // trailer, which the service needs in order to decompress the body.
                    using (var countingStream = new ByteCountingStream(gzipStream, (total) =>
                    {
                        // The callback receives a running total from the wrapper; a progress line
                        // is logged whenever the total has grown by 100 MB since the last logged
                        // value, so at 100 MB, then at 200 MB, and so on.
                        bytesWritten = total;
                        if (total - lastLoggedBytes >= logInterval)
                        {
                            Log.Debug($"Streaming {reportType}: {bytesWritten / (1024*1024)}MB compressed");
                            lastLoggedBytes = total;
                        }
                    }))
                    {
                        // Transform XML directly to FO stream with compression
                        TransformXmlToFO(xmlFile, xslFile, countingStream);
                    }
                }

                // Measured after both using blocks close, so it includes the final compression and
                // the trailer write.
                var transformDuration = DateTime.UtcNow - bufferFlushStart;
                Log.Info($"Transform complete: {reportType}, {bytesWritten:N0} bytes compressed, {transformDuration.TotalSeconds:F1}s");
            }
            catch (Exception ex)
            {
                Log.Error($"Transform failed for {reportType}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Transform XML using XslCompiledTransform and write directly to output stream
        /// </summary>
        private void TransformXmlToFO(string xmlFile, string xslFile, Stream outputStream)
        {
            // Compile XSL - document() functions resolve via relative paths
            var xslt = new XslCompiledTransform();
            // The two flags enable the XSLT document() function and embedded script blocks in the
            // stylesheet.
            var settings = new XsltSettings(true, true);

            // Use default resolver for relative paths (document('logo.xsl') resolves relative to XSL file)
            var resolver = new XmlUrlResolver();
            // Reading the stylesheet through XmlReader.Create(path) gives it a base URI, which the
            // resolver uses to find relative document() and import targets. The stylesheet is
            // compiled again on every call, which means once per attempt.
            using (XmlReader xslReader = XmlReader.Create(xslFile))
            {
                xslt.Load(xslReader, settings, resolver);
            }

            // Transform with streaming output - output is already gzip-compressed via ByteCountingStream wrapper
            using (XmlReader xmlReader = XmlReader.Create(xmlFile))
            {
                // Create writer settings for output (UTF-8 with BOM)
                var writerSettings = new XmlWriterSettings
                {
                    Encoding = new System.Text.UTF8Encoding(true),
                    Indent = false, // Don't indent
                    CloseOutput = false, // Don't close the underlying gzip stream
                    Async = false
                };
                // Only an alias; the stream written here is the caller's counting wrapper, not the
                // HTTP stream.
                Stream countedOutputStream = outputStream;
                using (XmlWriter xmlWriter = XmlWriter.Create(countedOutputStream, writerSettings))
                {
                    // Because an XmlWriter is passed in, the output encoding and formatting come
                    // from writerSettings rather than from the stylesheet's xsl:output element.
                    xslt.Transform(xmlReader, xmlWriter);
                    // Flushed so that all buffered FO text reaches the wrapper stream; with
                    // CloseOutput false, disposing the writer leaves that stream open for the
                    // caller to close.
                    xmlWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Decides, after a non-success reply, whether the caller should loop again: returning
        /// normally means retry after the sleep done here, and throwing means give up. Only 429 and
        /// 5xx statuses are retried, and never on the last attempt. With maxRetries 3, a 503 sleeps
        /// 1 s after the first attempt and 2 s after the second, and on the third it throws with
        /// the response body.
        /// </summary>
        private void HandleServiceError(HttpResponseMessage response, int attempt, int maxRetries, RapportTypeEnum reportType)
        {
            // 429 Too Many Requests
            if ((int)response.StatusCode == 429 && attempt < maxRetries - 1)
            {
                // 2^attempt seconds: 1, 2, 4.
                var delay = TimeSpan.FromSeconds(Math.Pow(2, attempt));
                Log.Debug($"Rate limited for {reportType}, retrying after {delay.TotalSeconds}s");
                Thread.Sleep(delay);
                return;
            }

            if ((int)response.StatusCode >= 500 && attempt < maxRetries - 1)
            {
                Log.Debug($"Server error {response.StatusCode} for {reportType}, retrying...");
                Thread.Sleep(TimeSpan.FromSeconds(attempt + 1));
                return;
            }

            // The response body is read as text only so it can go into the exception message.
            var errorContent = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            throw new InvalidOperationException($"Service error {response.StatusCode} for {reportType}: {errorContent}");
        }
    }

    // Helper: PushStreamContent - enables streaming without buffering entire payload in memory
    public class PushStreamContent : HttpContent
    {
        /// <summary>
        /// Callback that writes the entire request body; it receives the transport stream, this
        /// content object and the transport context.
        /// </summary>
        private readonly Action<Stream, HttpContent, TransportContext> _onStreamAvailable;

        public PushStreamContent(Action<Stream, HttpContent, TransportContext> onStreamAvailable, string mediaType)
        {
            _onStreamAvailable = onStreamAvailable;
            Headers.ContentType = new MediaTypeHeaderValue(mediaType);
        }

        /// <summary>
        /// Called by HttpClient when it sends the body. Task.Run moves the synchronous callback
        /// onto a thread-pool thread. The returned task completes when the callback returns, and an
        /// exception from the callback faults it.
        /// </summary>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Don't buffer - transform and compress directly to HTTP output stream
            return Task.Run(() => _onStreamAvailable(stream, this, context));
        }

        /// <summary>
        /// Returning false means no Content-Length header is sent, so the body goes out with
        /// chunked transfer encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1; // Unknown length (streaming)
            return false;
        }
    }
}
