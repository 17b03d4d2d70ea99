// Stand-in for DAZzleONE.exe, the program OrderProcess prints shipping labels and verifies
// addresses with. It reads the input XML named on its command line and writes the output file the
// input names, in the shape DazzleCommunicator reads; no label is printed.
//   Start="PRINTING": a PackageResuts element per package with its Reference, a TrackingCode and
//   a TrackingID; a package without weight or ZIP code gets a TrackingCode without '-'. The line it
//   prints names whether the run is a test print (Test="YES") and the ship date (DateAdvance days
//   from today).
//   Otherwise (address verification): a Package element per package with its ref and a
//   PackageResult code: 22 without a street, 21 without a usable ZIP code, 25 without city or
//   state, 31 for a full address; a ToDeliveryPoint, the last two digits of the house number,
//   where ToAddress1 begins with one.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DAZzle
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: DAZzleONE INPUT_XML");
                return 1;
            }

            var input = XDocument.Load(args[0]).Root;
            string layout = (string)input.Attribute("Layout");
            if (!File.Exists(layout))
            {
                Console.Error.WriteLine("Layout not found: " + layout);
                return 2;
            }

            bool printing = (string)input.Attribute("Start") == "PRINTING";
            var packages = input.Elements("Package").ToList();
            var output = new XElement("DAZzle", packages.Select(p => printing ? Label(p) : Verify(p)));

            string outputFile = (string)input.Attribute("OutputFile");
            string written = outputFile + ".tmp";
            output.Save(written);
            File.Move(written, outputFile);
            string labels = !printing ? "" : string.Format(", {0}, ship date {1}", (string)input.Attribute("Test") == "YES" ? "test print" : "not a test print",
                string.Join(", ", packages.Select(p => DateTime.Today.AddDays((int?)p.Element("DateAdvance") ?? 0).ToString("yyyy-MM-dd")).Distinct()));
            Console.WriteLine("{0} {1} package(s) with layout {2}{3} -> {4}", printing ? "Printed" : "Verified", packages.Count, Path.GetFileName(layout), labels, outputFile);
            return 0;
        }

        static XElement Label(XElement package)
        {
            string reference = (string)package.Element("ReferenceID");
            decimal weight;
            decimal.TryParse((string)package.Element("WeightOz"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out weight);
            string problem = weight <= 0 ? "NO WEIGHT" : !UsableZip(package) ? "NO ZIP CODE" : null;

            string trackingId = problem == null ? TrackingNumber(package) : "";
            string trackingCode = problem == null ? string.Join("-", Enumerable.Range(0, trackingId.Length / 4).Select(i => trackingId.Substring(i * 4, 4))) + "-" + trackingId.Substring(trackingId.Length / 4 * 4) : "REJECTED " + problem;
            return new XElement("PackageResuts", new XAttribute("Reference", reference),
                new XElement("TrackingCode", trackingCode),
                new XElement("TrackingID", trackingId));
        }

        static XElement Verify(XElement package)
        {
            int code = string.IsNullOrWhiteSpace((string)package.Element("ToAddress1")) ? 22
                : !UsableZip(package) ? 21
                : string.IsNullOrWhiteSpace((string)package.Element("ToCity")) || string.IsNullOrWhiteSpace((string)package.Element("ToState")) ? 25
                : 31;
            string houseNumber = Regex.Match((string)package.Element("ToAddress1") ?? "", @"^\s*(\d+)").Groups[1].Value;
            return new XElement("Package", new XAttribute("ref", (string)package.Element("ReferenceID")), new XElement("PackageResult", code),
                houseNumber.Length == 0 ? null : new XElement("ToDeliveryPoint", ("0" + houseNumber).Substring(houseNumber.Length - 1)));
        }

        /// <summary>
        /// A US ZIP code has 5 or 5+4 digits; other countries need one at all.
        /// </summary>
        static bool UsableZip(XElement package)
        {
            string zip = ((string)package.Element("ToPostalCode") ?? "").Trim();
            string country = ((string)package.Element("ToCountry") ?? "").Trim();
            return country.Length == 0 || country == "US" ? Regex.IsMatch(zip, @"^\d{5}(-?\d{4})?$") : zip.Length > 0;
        }

        /// <summary>
        /// A 22-digit number from the mail class and the last 17 digits of the order's reference,
        /// ending in a mod-10 check digit.
        /// </summary>
        static string TrackingNumber(XElement package)
        {
            string mailClass = (string)package.Element("MailClass") ?? "";
            string digits = new string(((string)package.Element("ReferenceID") ?? "").Where(char.IsDigit).ToArray());
            digits = new string('0', 17) + digits;
            string body = "94" + string.Concat((mailClass + "  ").Take(2).Select(c => c % 10)) + digits.Substring(digits.Length - 17);
            int sum = body.Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            return body + (10 - sum % 10) % 10;
        }
    }
}
