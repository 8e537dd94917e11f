using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using Calranex.Utility;

namespace Calranex.UnityConnection.RestFunctions
{
    public enum MethodType
    {
        Get,
        Post
    }

    /// <summary>
    /// Outcome of one call to the server's REST interface.
    /// </summary>
    public class WebCallResult
    {
        public bool Success { get; set; }
        public string ResponseText { get; set; } = "";
        public Dictionary<string, object> JsonDictionary { get; set; }
    }

    /// <summary>
    /// Basic-auth HTTPS calls to the vmrest interface of a Connection server.
    /// </summary>
    public class ConnectionServerRest
    {
        private readonly string _authorization;
        private readonly bool _allowSelfSignedCertificate;

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Throws when the server cannot be reached or the login is refused.
        /// </summary>
        public ConnectionServerRest(string pServerName, string pLoginName, string pLoginPw, bool pAllowSelfSignedCertificate, bool pVerifyLogin, bool pForceSsl3 = false)
        {
            BaseUrl = $"https://{pServerName}:8443/vmrest/";
            _allowSelfSignedCertificate = pAllowSelfSignedCertificate;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pLoginName + ":" + pLoginPw));
            ServicePointManager.SecurityProtocol = pForceSsl3
                ? SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls
                : SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (!pVerifyLogin)
            {
                return;
            }
            WebCallResult result = GetCupiResponse(BaseUrl + "version", MethodType.Get, "", true);
            if (!result.Success)
            {
                throw new Exception($"Login to {pServerName} as {pLoginName} failed: {result.ResponseText}");
            }
        }

        private HttpWebRequest CreateRequest(string pUrl, MethodType pMethod)
        {
            var request = (HttpWebRequest)WebRequest.Create(pUrl);
            request.Method = pMethod == MethodType.Post ? "POST" : "GET";
            request.Headers[HttpRequestHeader.Authorization] = _authorization;
            request.Timeout = 60000;
            if (_allowSelfSignedCertificate)
            {
                request.ServerCertificateValidationCallback = AcceptCertificate;
            }
            return request;
        }

        private static bool AcceptCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Sends one request; with pJsonResponse the answer is asked for as JSON and parsed into JsonDictionary.
        /// On failure ResponseText holds the error.
        /// </summary>
        public WebCallResult GetCupiResponse(string pUrl, MethodType pMethod, string pBody, bool pJsonResponse)
        {
            var result = new WebCallResult();
            HttpWebResponse response;
            try
            {
                HttpWebRequest request = CreateRequest(pUrl, pMethod);
                request.Accept = pJsonResponse ? "application/json" : "application/xml";
                if (!string.IsNullOrEmpty(pBody))
                {
                    request.ContentType = pBody.TrimStart().StartsWith("<") ? "application/xml" : "application/json";
                    byte[] body = Encoding.UTF8.GetBytes(pBody);
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
                result.Success = true;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            catch (Exception ex)
            {
                result.ResponseText = ex.Message;
                return result;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                result.ResponseText = reader.ReadToEnd();
                if (!result.Success && result.ResponseText.Length == 0)
                {
                    result.ResponseText = $"{(int)response.StatusCode} {response.StatusDescription}";
                }
            }
            if (result.Success && pJsonResponse && result.ResponseText.Length > 0)
            {
                try
                {
                    result.JsonDictionary = new JavaScriptSerializer().DeserializeObject(result.ResponseText) as Dictionary<string, object>;
                }
                catch (Exception ex)
                {
                    Logger.Log("(warning) response is not JSON in GetCupiResponse on ConnectionServerRest.cs:" + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Saves attachment number pAttachmentIndex of a user's message into pLocalPath.
        /// </summary>
        public WebCallResult DownloadMessageAttachment(string pBaseUrl, string pLocalPath, string pUserObjectId, string pMessageObjectId, int pAttachmentIndex)
        {
            var result = new WebCallResult();
            string url = $"{pBaseUrl}messages/{Uri.EscapeDataString(pMessageObjectId)}/attachments/{pAttachmentIndex}?userobjectid={Uri.EscapeDataString(pUserObjectId)}";
            try
            {
                HttpWebRequest request = CreateRequest(url, MethodType.Get);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (var fileStream = File.Create(pLocalPath))
                {
                    responseStream.CopyTo(fileStream);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.ResponseText = ex.Message;
                Logger.Log($"(error) downloading message attachment in DownloadMessageAttachment on ConnectionServerRest.cs. Url={url}, error={ex.Message}");
            }
            return result;
        }
    }
}
