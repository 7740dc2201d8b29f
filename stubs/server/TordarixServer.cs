// Stand-in for the vendor's web services (DTInterim, DTUpdates), its S3 bucket and its WebDAV
// update folder; not the real thing. It answers, on this machine, the calls the library makes,
// computing each answer from the request and the files of its data folder:
//   POST .../DTInterim.asmx, .../DTUpdates.asmx  SOAP 1.1 (Basic credentials of server.json)
//   GET  /AutoUpdate/<app>/<file>                 WebDAV folder data/webdav/AutoUpdate
//   GET  /<bucket>/<key>                          S3 objects (path style) data/s3/<bucket>/<key>

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace Tordarix.Stubs.Server
{
    /// <summary>
    /// The stand-in server: an HttpListener on localhost and 127.0.0.1 at one port.
    /// </summary>
    public class TordarixServer
    {
        private const string SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XSD = "http://www.w3.org/2001/XMLSchema";

        private readonly HttpListener listener = new HttpListener();
        private readonly ServerData data;
        private Thread thread;

        /// <summary>
        /// A server for the port and the data folder (holding server.json, images.json,
        /// supported.json, programs.json, images/, programs/, s3/ and webdav/).
        /// </summary>
        public TordarixServer(int port, string dataFolder)
        {
            Port = port;
            data = new ServerData(dataFolder);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; private set; }

        public string DataFolder
        {
            get { return data.Folder; }
        }

        /// <summary>
        /// Starts listening; requests are answered on pool threads.
        /// </summary>
        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "TordarixServer" };
            thread.Start();
        }

        /// <summary>
        /// Stops listening and frees the port; a stopped server is not started again.
        /// </summary>
        public void Stop()
        {
            listener.Close();
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException
                                           || ex is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString).ToArray();

                if (request.HttpMethod == "POST" && path.Length > 0
                    && path[path.Length - 1].EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                {
                    HandleSoap(request, response, path[path.Length - 1]);
                }
                else if (request.HttpMethod == "GET" && path.Length > 0 && path[0] == "AutoUpdate")
                {
                    HandleWebDav(response, path);
                }
                else if (request.HttpMethod == "GET" && path.Length > 0)
                {
                    HandleS3(response, path);
                }
                else
                {
                    Send(response, 405, "text/plain", Encoding.UTF8.GetBytes("Method not allowed"));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("TordarixServer: {0} {1}: {2}", request.HttpMethod, request.Url, ex);
                try
                {
                    Send(response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
                catch (Exception)
                {
                    // The answer was already under way.
                }
            }
            finally
            {
                response.Close();
            }
        }

        #region SOAP

        /// <summary>
        /// A SOAP 1.1 document/literal wrapped call; the method is named by the SOAPAction
        /// "&lt;namespace&gt;/&lt;method&gt;" and by the body's element.
        /// </summary>
        private void HandleSoap(HttpListenerRequest request, HttpListenerResponse response, string page)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            if (!Authorized(request))
            {
                response.AddHeader("WWW-Authenticate", "Basic realm=\"DetectorToolsWS\"");
                Send(response, 401, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
                return;
            }

            string ns;
            if (string.Equals(page, "DTInterim.asmx", StringComparison.OrdinalIgnoreCase))
            {
                ns = DTInterimService.Namespace;
            }
            else if (string.Equals(page, "DTUpdates.asmx", StringComparison.OrdinalIgnoreCase))
            {
                ns = DTUpdatesService.Namespace;
            }
            else
            {
                Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("No such service: " + page));
                return;
            }

            string action = (request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
            try
            {
                XmlDocument envelope = new XmlDocument();
                try
                {
                    envelope.LoadXml(body);
                }
                catch (XmlException ex)
                {
                    throw new SoapFaultException("Malformed request: " + ex.Message);
                }
                XmlNamespaceManager names = new XmlNamespaceManager(envelope.NameTable);
                names.AddNamespace("soap", SOAP_ENV);
                XmlElement call = envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", names) as XmlElement;
                if (call == null || call.NamespaceURI != ns || action != ns + "/" + call.LocalName)
                {
                    throw new SoapFaultException("Unknown SOAPAction: " + action);
                }

                SoapAnswer answer = ns == DTInterimService.Namespace
                    ? new DTInterimService(data).Invoke(call.LocalName, call)
                    : new DTUpdatesService(data).Invoke(call.LocalName, call);
                Send(response, 200, "text/xml; charset=utf-8", SoapResponse(ns, call.LocalName, answer));
            }
            catch (SoapFaultException ex)
            {
                Send(response, 500, "text/xml; charset=utf-8", SoapFault(ex.Message));
            }
        }

        /// <summary>
        /// Basic credentials equal to server.json's User and Pass; any caller when User is empty.
        /// </summary>
        private bool Authorized(HttpListenerRequest request)
        {
            ServerSettings settings = data.Settings;
            if (string.IsNullOrEmpty(settings.User))
            {
                return true;
            }

            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                return pair == settings.User + ":" + settings.Pass;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static byte[] SoapResponse(string ns, string operation, SoapAnswer answer)
        {
            return WriteEnvelope(writer =>
            {
                writer.WriteStartElement(operation + "Response", ns);
                writer.WriteElementString(operation + "Result", ns, answer.Result);
                foreach (var parameter in answer.Parameters)
                {
                    writer.WriteStartElement(parameter.Key, ns);
                    if (parameter.Value == null)
                    {
                        writer.WriteAttributeString("xsi", "nil", XSI, "true");
                    }
                    else if (parameter.Value is byte[])
                    {
                        byte[] bytes = (byte[])parameter.Value;
                        writer.WriteBase64(bytes, 0, bytes.Length);
                    }
                    else if (parameter.Value is bool)
                    {
                        writer.WriteString(XmlConvert.ToString((bool)parameter.Value));
                    }
                    else
                    {
                        writer.WriteString(parameter.Value.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }

        private static byte[] SoapFault(string message)
        {
            return WriteEnvelope(writer =>
            {
                writer.WriteStartElement("soap", "Fault", SOAP_ENV);
                writer.WriteElementString("faultcode", "soap:Client");
                writer.WriteElementString("faultstring", message);
                writer.WriteElementString("detail", string.Empty);
                writer.WriteEndElement();
            });
        }

        private static byte[] WriteEnvelope(Action<XmlWriter> body)
        {
            return Xml(writer =>
            {
                writer.WriteStartElement("soap", "Envelope", SOAP_ENV);
                writer.WriteAttributeString("xmlns", "xsi", null, XSI);
                writer.WriteAttributeString("xmlns", "xsd", null, XSD);
                writer.WriteStartElement("soap", "Body", SOAP_ENV);
                body(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }

        #endregion

        #region S3

        /// <summary>
        /// GetObject, path style: /&lt;bucket&gt;/&lt;key&gt; is the file s3/&lt;bucket&gt;/&lt;key&gt;.
        /// </summary>
        private void HandleS3(HttpListenerResponse response, string[] path)
        {
            string bucket = path[0];
            string key = string.Join("/", path.Skip(1));
            string bucketFolder = data.PathOf(Path.Combine("s3", bucket));

            if (bucket == "." || bucket == ".." || !Directory.Exists(bucketFolder))
            {
                SendS3Error(response, 404, "NoSuchBucket", "The specified bucket does not exist.", bucket);
                return;
            }

            string file = Inside(bucketFolder, key);
            if (file == null || !File.Exists(file))
            {
                SendS3Error(response, 404, "NoSuchKey", "The specified key does not exist.", key);
                return;
            }

            byte[] bytes = File.ReadAllBytes(file);
            string etag;
            using (MD5 md5 = MD5.Create())
            {
                etag = "\"" + BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant() + "\"";
            }
            response.AddHeader("ETag", etag);
            response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
            response.AddHeader("Accept-Ranges", "bytes");
            Send(response, 200, "application/octet-stream", bytes);
        }

        private static void SendS3Error(HttpListenerResponse response, int status, string code, string message, string resource)
        {
            Send(response, status, "application/xml", Xml(writer =>
            {
                writer.WriteStartElement("Error");
                writer.WriteElementString("Code", code);
                writer.WriteElementString("Message", message);
                writer.WriteElementString(code == "NoSuchBucket" ? "BucketName" : "Key", resource);
                writer.WriteElementString("RequestId", Guid.NewGuid().ToString("N"));
                writer.WriteEndElement();
            }));
        }

        #endregion

        #region WebDAV

        /// <summary>
        /// GET /AutoUpdate/&lt;app&gt;/&lt;file&gt; from webdav/AutoUpdate; 200, 404, or 403 for a
        /// name that leaves the folder.
        /// </summary>
        private void HandleWebDav(HttpListenerResponse response, string[] path)
        {
            string root = data.PathOf("webdav");
            string file = Inside(root, string.Join("/", path));
            if (file == null)
            {
                Send(response, 403, "text/plain", Encoding.UTF8.GetBytes("Forbidden"));
            }
            else if (!File.Exists(file))
            {
                Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            else
            {
                Send(response, 200, "application/octet-stream", File.ReadAllBytes(file));
            }
        }

        #endregion

        /// <summary>
        /// The full path of a relative name inside a folder, or null when it leaves the folder.
        /// </summary>
        private static string Inside(string folder, string name)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, name.Replace('\\', '/')));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        /// <summary>
        /// A UTF-8 XML document with its declaration.
        /// </summary>
        private static byte[] Xml(Action<XmlWriter> write)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartDocument();
                    write(writer);
                    writer.WriteEndDocument();
                }
                return stream.ToArray();
            }
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
