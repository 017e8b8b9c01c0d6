// A stand-in for the counting server: prints each hit on one line and answers 200 with an empty
// body, until it is stopped.
using System;
using System.Net;

string prefix = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8088") + "/";
HttpListener listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("counting on " + prefix);
while (true)
{
    HttpListenerContext context = listener.GetContext();
    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + Uri.UnescapeDataString(context.Request.RawUrl) + " " + context.Request.UserAgent);
    context.Response.Close();
}
