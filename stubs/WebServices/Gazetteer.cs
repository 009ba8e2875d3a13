// The web stand-in's small gazetteer (gazetteer.tsv beside the program): places for address search and network
// ranges for geolocation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WebServices
{
    public sealed class Place
    {
        public string Id, Street, City, PostCode, Country;
        public double Lat, Lng;
        public string FormattedAddress => Street + ", " + City + " " + PostCode + ", " + Country;
    }

    public sealed class NetworkPlace
    {
        public byte[] Network;
        public int PrefixLength;
        public string City, Country;
        public int Accuracy;
        public double Lat, Lng;
    }

    public sealed class Gazetteer
    {
        readonly List<Place> places = new List<Place>();
        readonly List<NetworkPlace> networks = new List<NetworkPlace>();

        public IReadOnlyList<Place> Places => places;

        public static Gazetteer Load(string path)
        {
            var g = new Gazetteer();
            if (!File.Exists(path)) return g;
            foreach (string raw in File.ReadAllLines(path))
            {
                if (raw.Length == 0 || raw[0] == '#') continue;
                string[] f = raw.Split('\t');
                if (f.Length < 7) continue;
                double lat = double.Parse(f[5], CultureInfo.InvariantCulture);
                double lng = double.Parse(f[6], CultureInfo.InvariantCulture);
                if (f[0] == "place")
                {
                    g.places.Add(new Place { Id = "standin-" + g.places.Count, Street = f[1], City = f[2], PostCode = f[3], Country = f[4], Lat = lat, Lng = lng });
                }
                else if (f[0] == "ip")
                {
                    string[] cidr = f[1].Split('/');
                    g.networks.Add(new NetworkPlace
                    {
                        Network = IPAddress.Parse(cidr[0]).GetAddressBytes(),
                        PrefixLength = int.Parse(cidr[1], CultureInfo.InvariantCulture),
                        City = f[2],
                        Accuracy = int.Parse(f[3], CultureInfo.InvariantCulture),
                        Country = f[4],
                        Lat = lat,
                        Lng = lng
                    });
                }
            }
            return g;
        }

        static readonly HashSet<string> CommonWords = new HashSet<string> { "street", "st", "road", "rd", "avenue", "ave", "lane", "the", "of", "upon", "de", "du" };

        static string Normalise(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in (s ?? "").ToLowerInvariant())
                sb.Append(char.IsLetterOrDigit(c) ? c : ' ');
            return " " + string.Join(" ", sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)) + " ";
        }

        static bool HasPhrase(string normalisedText, string phrase)
        {
            string p = Normalise(phrase);
            return p.Trim().Length > 0 && normalisedText.Contains(p);
        }

        /// <summary>The places that the address names, best match first (none when nothing in it is known).</summary>
        public List<Place> Search(string address)
        {
            // Unlike a real geocoding service, only the places listed in the gazetteer file can be
            // found, scored on postcode, city, country and street words. A missing file leaves
            // every search empty.
            string text = Normalise(address);
            string compact = text.Replace(" ", "");
            var scored = new List<(Place place, int score)>();

            foreach (Place p in places)
            {
                int score = 0;
                bool anchored = false;

                string postCompact = Normalise(p.PostCode).Replace(" ", "");
                string outward = Normalise(p.PostCode).Trim().Split(' ')[0];
                if (postCompact.Length > 0 && compact.Contains(postCompact)) { score += 6; anchored = true; }
                else if (outward.Length > 1 && text.Contains(" " + outward + " ")) { score += 3; anchored = true; }

                if (HasPhrase(text, p.City)) { score += 3; anchored = true; }
                if (HasPhrase(text, p.Country)) score += 1;

                // A street counts when all its own (not common) words are in the address.
                string[] words = Normalise(p.Street).Trim().Split(' ').Where(w => !CommonWords.Contains(w) && !w.Any(char.IsDigit)).ToArray();
                if (words.Length > 0 && words.All(w => text.Contains(" " + w + " "))) { score += 4; anchored = true; }

                if (anchored && score >= 3) scored.Add((p, score));
            }

            return scored.OrderByDescending(s => s.score).Select(s => s.place).Take(5).ToList();
        }

        /// <summary>The place of the network that holds the address (null when the gazetteer knows none).</summary>
        public NetworkPlace Locate(IPAddress address)
        {
            // Unlike a real geolocation service, the answer comes only from the network ranges in
            // the file, the longest matching prefix winning. Every loopback address is matched as
            // 127.0.0.1.
            if (address == null) return null;
            if (IPAddress.IsLoopback(address)) address = IPAddress.Loopback;
            if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
            byte[] a = address.GetAddressBytes();

            NetworkPlace best = null;
            foreach (NetworkPlace n in networks)
            {
                if (n.Network.Length != a.Length) continue;
                if (InNetwork(a, n.Network, n.PrefixLength) && (best == null || n.PrefixLength > best.PrefixLength)) best = n;
            }
            return best;
        }

        static bool InNetwork(byte[] address, byte[] network, int prefix)
        {
            for (int bit = 0; bit < prefix; bit++)
            {
                int i = bit / 8, mask = 0x80 >> (bit % 8);
                if ((address[i] & mask) != (network[i] & mask)) return false;
            }
            return true;
        }
    }
}
