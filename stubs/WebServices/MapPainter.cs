// The web stand-in's map picture: drawn with SkiaSharp for the asked centre, zoom, size, scale, map type and
// label styles, on the Web Mercator projection that map tiles use, so that the same ground shows the same
// streets at every centre and zoom.
using System;
using System.Collections.Specialized;
using System.Globalization;
using SkiaSharp;

namespace WebServices
{
    public sealed class MapRequest
    {
        public double Lat, Lng;
        public int Zoom, Width, Height, Scale;
        public string MapType;
        public bool RoadLabels = true, PoiLabels = true, TransitLabels = true;

        /// <summary>Reads the static-map query; returns an error text, or null when the request is good.</summary>
        public static string TryParse(NameValueCollection q, Gazetteer gazetteer, out MapRequest map)
        {
            map = new MapRequest();
            string center = q["center"];
            if (string.IsNullOrWhiteSpace(center)) return "The center parameter is missing.";
            string[] ll = center.Split(',');
            if (ll.Length == 2 &&
                double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out map.Lat) &&
                double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out map.Lng))
            {
            }
            else
            {
                var found = gazetteer.Search(center);
                if (found.Count == 0) return "The center could not be found: " + center;
                map.Lat = found[0].Lat;
                map.Lng = found[0].Lng;
            }
            if (map.Lat < -85.0511 || map.Lat > 85.0511 || map.Lng < -180 || map.Lng > 180) return "The center is out of range.";

            if (!int.TryParse(q["zoom"] ?? "", NumberStyles.Integer, CultureInfo.InvariantCulture, out map.Zoom)) return "The zoom parameter is missing.";
            map.Zoom = Math.Clamp(map.Zoom, 0, 21);

            string size = q["size"] ?? "";
            string[] wh = size.Split('x');
            if (wh.Length != 2 || !int.TryParse(wh[0], out map.Width) || !int.TryParse(wh[1], out map.Height) || map.Width < 1 || map.Height < 1)
                return "The size parameter must be WIDTHxHEIGHT.";
            map.Width = Math.Min(map.Width, 640);
            map.Height = Math.Min(map.Height, 640);

            map.Scale = 1;
            if (q["scale"] != null) int.TryParse(q["scale"], out map.Scale);
            map.Scale = Math.Clamp(map.Scale, 1, 4);

            map.MapType = (q["maptype"] ?? "roadmap").ToLowerInvariant();

            string[] styles = q.GetValues("style") ?? new string[0];
            foreach (string style in styles)
            {
                string s = style.ToLowerInvariant();
                // Of the style rules, only hiding labels is read: for roads, places, transit, or
                // all features when no feature is named. Every other style rule is ignored.
                if (!s.Contains("element:labels") || !s.Contains("visibility:off")) continue;
                if (s.Contains("feature:road")) map.RoadLabels = false;
                else if (s.Contains("feature:poi")) map.PoiLabels = false;
                else if (s.Contains("feature:transit")) map.TransitLabels = false;
                else if (!s.Contains("feature:")) map.RoadLabels = map.PoiLabels = map.TransitLabels = false;
            }
            return null;
        }
    }

    public static class MapPainter
    {
        const double StreetSpacing17 = 96;   // world pixels at zoom 17 between streets (about 115 m)
        const double StreetWidth17 = 10;

        public static double WorldX(double lng, int zoom) => (lng + 180.0) / 360.0 * 256.0 * Math.Pow(2, zoom);

        public static double WorldY(double lat, int zoom)
        {
            double s = Math.Sin(lat * Math.PI / 180.0);
            return (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * 256.0 * Math.Pow(2, zoom);
        }

        /// <summary>
        /// The picture shows no real ground. It is a made-up grid of blocks and streets, with
        /// invented street names, places and stops seeded from the grid position, so the same
        /// ground looks the same each time. Satellite is drawn the same as hybrid, and any other
        /// map type as a roadmap.
        /// </summary>
        public static byte[] Paint(MapRequest m)
        {
            int w = m.Width * m.Scale, h = m.Height * m.Scale;
            double cx = WorldX(m.Lng, m.Zoom), cy = WorldY(m.Lat, m.Zoom);
            double left = cx - m.Width / 2.0, top = cy - m.Height / 2.0;   // world pixels of the picture's corner
            double toZ17 = Math.Pow(2, 17 - m.Zoom);                        // this zoom's world pixels -> zoom 17's
            bool hybrid = m.MapType == "hybrid" || m.MapType == "satellite";

            using var bitmap = new SKBitmap(w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(hybrid ? new SKColor(0x4B, 0x5D, 0x46) : new SKColor(0xF2, 0xEF, 0xE9));

            float Px(double worldX) => (float)((worldX - left) * m.Scale);
            float Py(double worldY) => (float)((worldY - top) * m.Scale);

            // Blocks: on hybrid, each block gets a shade from its grid position, as roofs and fields would.
            double spacing = StreetSpacing17 / toZ17;
            long firstCol = (long)Math.Floor(left / spacing), lastCol = (long)Math.Floor((left + m.Width) / spacing);
            long firstRow = (long)Math.Floor(top / spacing), lastRow = (long)Math.Floor((top + m.Height) / spacing);
            if (hybrid)
            {
                using var block = new SKPaint { Style = SKPaintStyle.Fill };
                for (long r = firstRow; r <= lastRow; r++)
                    for (long c = firstCol; c <= lastCol; c++)
                    {
                        int shade = (int)(Hash(c, r) % 40);
                        block.Color = new SKColor((byte)(0x55 + shade), (byte)(0x66 + shade / 2), (byte)(0x4C + shade / 3));
                        canvas.DrawRect(Px(c * spacing), Py(r * spacing), (float)(spacing * m.Scale), (float)(spacing * m.Scale), block);
                    }
            }

            // Streets on the zoom-17 grid, so they stay on the same ground at every zoom.
            float streetWidth = (float)(StreetWidth17 / toZ17 * m.Scale);
            using (var street = new SKPaint { Color = hybrid ? new SKColor(0xD8, 0xD0, 0xB8) : SKColors.White, StrokeWidth = Math.Max(1f, streetWidth), IsAntialias = true })
            using (var edge = new SKPaint { Color = new SKColor(0xD6, 0xD1, 0xC8), StrokeWidth = Math.Max(1f, streetWidth) + 2 * m.Scale, IsAntialias = true })
            {
                for (long c = firstCol; c <= lastCol + 1; c++)
                {
                    float x = Px(c * spacing);
                    if (!hybrid) canvas.DrawLine(x, 0, x, h, edge);
                    canvas.DrawLine(x, 0, x, h, street);
                }
                for (long r = firstRow; r <= lastRow + 1; r++)
                {
                    float y = Py(r * spacing);
                    if (!hybrid) canvas.DrawLine(0, y, w, y, edge);
                    canvas.DrawLine(0, y, w, y, street);
                }
            }

            // Tile borders of this zoom, faint.
            using (var tile = new SKPaint { Color = new SKColor(0, 0, 0, 24), StrokeWidth = 1 })
            {
                for (double x = Math.Ceiling(left / 256) * 256; x < left + m.Width; x += 256) canvas.DrawLine(Px(x), 0, Px(x), h, tile);
                for (double y = Math.Ceiling(top / 256) * 256; y < top + m.Height; y += 256) canvas.DrawLine(0, Py(y), w, Py(y), tile);
            }

            using var font = new SKFont(SKTypeface.Default, 11 * m.Scale);
            using var text = new SKPaint { Color = hybrid ? SKColors.White : new SKColor(0x44, 0x44, 0x44), IsAntialias = true };

            if (m.RoadLabels)
            {
                for (long r = firstRow; r <= lastRow + 1; r++)
                    for (long c = firstCol; c <= lastCol; c++)
                        canvas.DrawText(StreetName(r, "Street"), Px((c + 0.3) * spacing), Py(r * spacing) - streetWidth, SKTextAlign.Left, font, text);
            }

            if (m.PoiLabels)
            {
                using var poi = new SKPaint { Color = new SKColor(0xE0, 0x6C, 0x3C), IsAntialias = true };
                for (long r = firstRow; r <= lastRow; r++)
                    for (long c = firstCol; c <= lastCol; c++)
                    {
                        if (Hash(c, r) % 5 != 0) continue;
                        float x = Px((c + 0.5) * spacing), y = Py((r + 0.5) * spacing);
                        canvas.DrawCircle(x, y, 4 * m.Scale, poi);
                        canvas.DrawText("Place " + (Hash(r, c) % 100), x, y + 14 * m.Scale, SKTextAlign.Center, font, text);
                    }
            }

            if (m.TransitLabels)
            {
                using var stop = new SKPaint { Color = new SKColor(0x1A, 0x73, 0xE8), IsAntialias = true };
                for (long r = firstRow; r <= lastRow + 1; r++)
                    for (long c = firstCol; c <= lastCol + 1; c++)
                    {
                        if (Hash(c * 7, r * 3) % 9 != 0) continue;
                        float x = Px(c * spacing), y = Py(r * spacing);
                        canvas.DrawRect(x - 4 * m.Scale, y - 4 * m.Scale, 8 * m.Scale, 8 * m.Scale, stop);
                    }
            }

            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        static string StreetName(long row, string kind)
        {
            string[] names = { "Mill", "Church", "Station", "Park", "Victoria", "Queen", "King", "Bridge", "Green", "Manor", "School", "West" };
            return names[(int)(((row % names.Length) + names.Length) % names.Length)] + " " + kind;
        }

        static ulong Hash(long a, long b)
        {
            ulong x = (ulong)(a * 73856093L) ^ (ulong)(b * 19349663L);
            x ^= x >> 33; x *= 0xff51afd7ed558ccdUL; x ^= x >> 33;
            return x;
        }
    }
}
