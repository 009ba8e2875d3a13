// The HTTP side of the web stand-in: an HttpListener on 127.0.0.1 that answers by path.
//   POST .../validateLicense, .../CheckLicenseKeyValidity, .../retrieveLicenseData  -> always refused
//   GET  /maps/api/staticmap?center=LAT,LNG&zoom=Z&size=WxH[&scale=S][&maptype=T][&style=...]  -> PNG map picture
//   GET  /maps/api/geocode/json?address=TEXT  -> places from the gazetteer, in the geocoding answer's form
//   POST /geolocation/v1/geolocate  -> the place of the caller's network address, from the gazetteer
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebServices
{
    public sealed class StandInServer : IDisposable
    {
        readonly HttpListener listener;
        readonly Gazetteer gazetteer;
        readonly Thread thread;
        volatile bool stopping;

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>Number of requests answered (any path).</summary>
        public int RequestCount;

        StandInServer(int port, Gazetteer places)
        {
            Port = port;
            gazetteer = places;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "WebStandIn" };
            thread.Start();
        }

        /// <summary>Starts the stand-in on 127.0.0.1:port (0 picks a free port).</summary>
        public static StandInServer Start(int port = 0, string gazetteerPath = null)
        {
            var places = Gazetteer.Load(gazetteerPath ?? Path.Combine(AppContext.BaseDirectory, "gazetteer.tsv"));
            if (port != 0) return new StandInServer(port, places);

            // A free port can be taken by someone else between the probe and the bind: try a few.
            for (int attempt = 0; ; attempt++)
            {
                try { return new StandInServer(FreeLoopbackPort(), places); }
                catch (HttpListenerException) when (attempt < 5) { }
            }
        }

        public static int FreeLoopbackPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Loop()
        {
            while (!stopping)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { if (stopping) return; continue; }
                Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                Route(ctx);
            }
            catch (Exception e)
            {
                try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes("Stand-in error: " + e.Message)); } catch (Exception) { }
            }
            Interlocked.Increment(ref RequestCount);
        }

        void Route(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string path = req.Url.AbsolutePath.TrimEnd('/');
            string last = path.Substring(path.LastIndexOf('/') + 1);
            // The original host is only logged. Answers depend on the path alone, so every host
            // asked for gets the same replies.
            string host = req.Headers["X-Original-Host"] ?? req.Url.Host;
            Console.WriteLine($"[web] {req.HttpMethod} {host}{req.Url.PathAndQuery}");

            switch (last)
            {
                case "validateLicense":
                case "CheckLicenseKeyValidity":
                case "retrieveLicenseData":
                    // The licence server never accepts a key here: every licence question is refused in the body
                    // of a normal answer, as the licence server words a key it does not know.
                    SendJson(ctx, 200, "{\"success\":false,\"code\":\"not-found\",\"message\":\"License key not found\"}");
                    return;
            }

            if (path.EndsWith("/maps/api/staticmap", StringComparison.OrdinalIgnoreCase))
            {
                StaticMap(ctx);
                return;
            }
            if (path.EndsWith("/maps/api/geocode/json", StringComparison.OrdinalIgnoreCase))
            {
                Geocode(ctx);
                return;
            }
            if (path.EndsWith("/geolocation/v1/geolocate", StringComparison.OrdinalIgnoreCase))
            {
                Geolocate(ctx);
                return;
            }

            Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
        }

        void StaticMap(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string error = MapRequest.TryParse(q, gazetteer, out MapRequest map);
            if (error != null)
            {
                Send(ctx, 400, "text/plain", Encoding.UTF8.GetBytes(error));
                return;
            }
            Send(ctx, 200, "image/png", MapPainter.Paint(map));
        }

        void Geocode(HttpListenerContext ctx)
        {
            string address = ctx.Request.QueryString["address"];
            if (string.IsNullOrWhiteSpace(address))
            {
                SendJson(ctx, 200, "{\"results\":[],\"status\":\"INVALID_REQUEST\",\"error_message\":\"Missing the address parameter.\"}");
                return;
            }

            var found = gazetteer.Search(address);
            var sb = new StringBuilder("{\"results\":[");
            for (int i = 0; i < found.Count; i++)
            {
                Place p = found[i];
                if (i > 0) sb.Append(',');
                // Every result is reported as a rooftop street address, however loosely it matched
                // the search.
                sb.Append("{\"formatted_address\":").Append(Json.Str(p.FormattedAddress))
                  .Append(",\"geometry\":{\"location\":{\"lat\":").Append(Json.Num(p.Lat)).Append(",\"lng\":").Append(Json.Num(p.Lng))
                  .Append("},\"location_type\":\"ROOFTOP\"},\"place_id\":").Append(Json.Str(p.Id))
                  .Append(",\"types\":[\"street_address\"]}");
            }
            sb.Append("],\"status\":\"").Append(found.Count > 0 ? "OK" : "ZERO_RESULTS").Append("\"}");
            SendJson(ctx, 200, sb.ToString());
        }

        void Geolocate(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();

            // A body that asks not to use the network address leaves nothing to go on.
            bool considerIp = body.Replace(" ", "").IndexOf("\"considerIp\":false", StringComparison.OrdinalIgnoreCase) < 0;
            IPAddress address = ClientAddress(ctx.Request);
            // The request body is read only for considerIp set to false. Any wifi or cell data in
            // it is ignored, so the answer rests on the caller's address or the first
            // X-Forwarded-For entry.
            NetworkPlace place = considerIp ? gazetteer.Locate(address) : null;
            if (place == null)
            {
                SendJson(ctx, 404, "{\"error\":{\"code\":404,\"message\":\"Not Found\",\"errors\":[{\"domain\":\"geolocation\",\"reason\":\"notFound\",\"message\":\"Not Found\"}]}}");
                return;
            }

            SendJson(ctx, 200, "{\"location\":{\"lat\":" + Json.Num(place.Lat) + ",\"lng\":" + Json.Num(place.Lng) + "},\"accuracy\":" +
                               place.Accuracy.ToString(CultureInfo.InvariantCulture) + "}");
        }

        static IPAddress ClientAddress(HttpListenerRequest req)
        {
            string forwarded = req.Headers["X-Forwarded-For"];
            if (!string.IsNullOrEmpty(forwarded) && IPAddress.TryParse(forwarded.Split(',')[0].Trim(), out IPAddress f)) return f;
            return req.RemoteEndPoint?.Address ?? IPAddress.Loopback;
        }

        static void SendJson(HttpListenerContext ctx, int status, string json)
        {
            Send(ctx, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }

        static void Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            stopping = true;
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }

    static class Json
    {
        public static string Num(double v) => v.ToString("0.0######", CultureInfo.InvariantCulture);

        public static string Str(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
