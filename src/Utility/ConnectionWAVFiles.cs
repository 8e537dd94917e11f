using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Calranex.Utility
{
    /// <summary>
    /// Fetches stream files (greetings, voice names) from a Connection server's vmrest voicefiles resource.
    /// </summary>
    public static class ConnectionWAVFiles
    {
        /// <summary>
        /// Downloads the stream file pStreamFileName into pLocalFile over HTTPS. Returns false on any failure.
        /// </summary>
        public static bool DownloadWavFile(string pServerName, string pLoginName, string pLoginPw, string pLocalFile, string pStreamFileName,
                                           string pProxyLoginName, string pProxyPw, bool pForceTls10)
        {
            Logger.Log("[debug] Entering DownloadWavFile in ConnectionWAVFiles.cs", true, false, false, true);
            string url = $"https://{pServerName}:8443/vmrest/voicefiles/{Uri.EscapeDataString(pStreamFileName ?? "")}";
            try
            {
                ServicePointManager.SecurityProtocol = pForceTls10
                    ? SecurityProtocolType.Tls
                    : SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pLoginName + ":" + pLoginPw));
                request.ServerCertificateValidationCallback = AcceptCertificate;
                request.Timeout = 120000;
                if (!string.IsNullOrEmpty(pProxyLoginName) && request.Proxy != null)
                {
                    request.Proxy.Credentials = new NetworkCredential(pProxyLoginName, pProxyPw);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (var fileStream = File.Create(pLocalFile))
                {
                    responseStream.CopyTo(fileStream);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log($"(error) downloading stream file in DownloadWavFile on ConnectionWAVFiles.cs. Url={url}, error={ex.Message}");
                return false;
            }
        }

        private static bool AcceptCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }
    }
}
