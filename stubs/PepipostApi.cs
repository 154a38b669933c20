// Stand-in for Pepipost's mail API: prints each request's api_key and body.
using System.Net;

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:5025/");
listener.Start();
Console.WriteLine("Listening");
while (true)
{
    var context = listener.GetContext();
    var apiKey = context.Request.Headers["api_key"];
    Console.WriteLine(apiKey + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
    context.Response.StatusCode = string.IsNullOrEmpty(apiKey) ? 401 : 202;
    context.Response.Close();
}
