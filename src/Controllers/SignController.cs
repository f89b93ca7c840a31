/*
 * Relays a POSTed JSON body to a configured passthru endpoint after obtaining an access token.
 * Each call to PassThru reads the raw request body and gets a new token by posting a
 * password-grant form to the token endpoint. It then posts the body, with that token as a bearer
 * header, to the passthru endpoint and parses the reply as a JSON object. Both outbound calls go
 * through DoRequest, and every URL and credential comes from app settings. Any exception becomes a
 * 500 response.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

using Newtonsoft.Json.Linq;


namespace GalveTix.PassThru.Controllers
{
    public class SignController : ApiController
    {
        
        [HttpPost]
        [Route("sign/passthru")]
        public async Task<JObject> PassThru(HttpRequestMessage request)
        {
            try
            {
                // The body is read as plain text and never parsed, so it is forwarded exactly as
                // the client sent it.
                string body = await request.Content.ReadAsStringAsync();

                // A token is fetched on every request and must exist before the passthru call,
                // which needs it for its Authorization header.
                string renvifenToken = GenerateRenvifenToken();
                string response = GenerateDocusignEnvelope(body, renvifenToken);
                // The upstream reply must be a JSON object; an array or non-JSON text makes Parse
                // throw, which ends in the 500 below.
                return JObject.Parse(response);
            }
            catch (Exception ex)
            {
                // This catches token, network and parse failures alike, sends a fixed message as
                // the body and puts the exception text in the reason phrase.
                HttpResponseMessage responseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                responseMessage.Content = new StringContent("An error occurred, please try again or contact the administrator.");
                responseMessage.ReasonPhrase = ex.Message;

                throw new HttpResponseException(responseMessage);
            }

        }

        private string GenerateRenvifenToken()
        {
            // Both values are escaped so characters such as & or = cannot split the form fields;
            // for example, "a&b" is sent as "a%26b".
            string parameters = string.Format("grant_type=password&username={0}&password={1}", Uri.EscapeDataString(GetUsername()), Uri.EscapeDataString(GetPassword()));
            string responseString = DoRequest(GetRenvifenOAuthTokenEndpoint(), parameters, null, "application/x-www-form-urlencoded");
            // If the reply has no access_token field, the indexer yields null, ToString throws,
            // and the caller returns 500.
            return JObject.Parse(responseString)["access_token"].ToString();
        }

        private string GenerateDocusignEnvelope(string body, string renvifenToken)
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
            headers.Add(new KeyValuePair<string, string>("Authorization", string.Format("BEARER {0}", renvifenToken)));
            
            return DoRequest(GetRenvifenDocusignPassThruEndpoint(), body, headers, "application/json");
        }

        private string GetUsername()
        {
            return ConfigurationManager.AppSettings["RENVIFEN_USERNAME"];
        }

        private string GetPassword()
        {
            return ConfigurationManager.AppSettings["RENVIFEN_PASSWORD"];
        }

        private string GetRenvifenOAuthTokenEndpoint()
        {
            return ConfigurationManager.AppSettings["RENVIFEN_OAUTHTOKEN_ENDPOINT"];
        }

        private string GetRenvifenDocusignPassThruEndpoint()
        {
            return ConfigurationManager.AppSettings["RENVIFEN_DOCUSIGN_PASSTHRU_ENDPOINT"];
        }

        /// <summary>
        /// Sends body as a UTF-8 POST and returns the whole response text; headers may be null. A
        /// non-success status makes GetResponse throw a WebException instead of returning text.
        /// </summary>
        private string DoRequest(string url, string body, List<KeyValuePair<string, string >> headers, string contentType)
        {
            WebRequest request = WebRequest.Create(url);
            request.ContentType = contentType;
            request.Method = "POST";
            
            if (headers != null)
                foreach (KeyValuePair<string, string> pair in headers)
                    request.Headers.Add(pair.Key, pair.Value);

            byte[] byteArray = Encoding.UTF8.GetBytes(body);
            // The length counts bytes, not characters; "é" is one character but two UTF-8 bytes.
            request.ContentLength = byteArray.Length;

            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);

                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    return new StreamReader(stream).ReadToEnd();
                }
            }
        }
    }
}
