// Stand-in for the Renvifen service, which can't be reached from here: its OAuth token endpoint and its DocuSign
// pass-through, at the address given first, for the user and password given next. All else is answered 400.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

string token = Guid.NewGuid().ToString("N");
HttpListener listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
while (true)
{
    HttpListenerContext context = listener.GetContext();
    string answer = null;
    try
    {
        answer = Answer(context.Request);
    }
    catch (Exception)
    {
    }
    context.Response.StatusCode = answer == null ? 400 : 200;
    context.Response.Close(Encoding.UTF8.GetBytes(answer ?? ""), false);
}

string Answer(HttpListenerRequest request)
{
    string body = new StreamReader(request.InputStream).ReadToEnd();
    if (request.Url.AbsolutePath == "/oauth/token")
    {
        NameValueCollection form = HttpUtility.ParseQueryString(body);
        bool valid = request.ContentType == "application/x-www-form-urlencoded" && form["grant_type"] == "password" && form["username"] == args[1] && form["password"] == args[2];
        return valid ? new JsonObject { ["access_token"] = token }.ToJsonString() : null;
    }
    if (request.Url.AbsolutePath != "/docusign/passthru"
        || !string.Equals(request.Headers["Authorization"], "Bearer " + token, StringComparison.OrdinalIgnoreCase))
        return null;
    JsonObject envelope = JsonNode.Parse(body).AsObject();
    return new JsonObject
    {
        ["envelopeId"] = Guid.NewGuid().ToString(),
        ["status"] = (string)envelope["status"] ?? "created",
        ["emailSubject"] = (string)envelope["emailSubject"]
    }.ToJsonString();
}
