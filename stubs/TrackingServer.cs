// Stand-in for the tracking server: prints each event posted to the given port, for any host.
using System;
using System.IO;
using System.Net;

class TrackingServer
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://+:" + args[0] + "/");
        listener.Start();
        while (true)
            Console.WriteLine(Receive(listener));
    }

    /// <summary>
    /// Answers the next request with 200 and returns its address and form fields.
    /// </summary>
    public static string Receive(HttpListener listener)
    {
        HttpListenerContext context = listener.GetContext();
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        context.Response.Close();
        return context.Request.RawUrl + " " + Uri.UnescapeDataString(body.Replace('+', ' '));
    }
}
