// Stand-in for the maker's web site: WorldClockService.svc (SOAP 1.1) computed from this machine's zone database, and the help pages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WordClock;

namespace Server
{
    public static class Program
    {
        static readonly Lazy<(string Zones, string Rules)> data = new Lazy<(string, string)>(Compute);

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.Create(args);
            app.MapPost("/WorldClockService.svc", (HttpRequest request) =>
            {
                string action = request.Headers["SOAPAction"].ToString().Trim('"');
                string operation = action.Substring(action.LastIndexOf('/') + 1);
                string result = operation == "GetTimezoneStr" ? data.Value.Zones : operation == "GetRulesStr" ? data.Value.Rules : null;
                // An unknown action gets a bare HTTP 400 in this stub, whereas a WCF service
                // answers with a SOAP fault.
                if (result == null) return Results.BadRequest();
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", service = "http://tempuri.org/";
                var envelope = new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(service + operation + "Response", new XElement(service + operation + "Result", result))));
                return Results.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
            });
            app.MapGet("/{page}", (string page) =>
            {
                string path = Path.Combine(AppContext.BaseDirectory, "help", Path.GetFileName(page));
                return File.Exists(path) ? Results.Text(File.ReadAllText(path), "text/html; charset=utf-8") : Results.NotFound();
            });
            return app;
        }

        // Every zone, Id its index; and for each zone whose offset changes, one rule a year for this year and next.
        static (string, string) Compute()
        {
            var zones = new List<TimeZones.WorldClockTimeZoneInfo>();
            var rules = new List<TimeZones.WorldClockDayLightSavingRule>();
            var system = TimeZoneInfo.GetSystemTimeZones();
            for (int id = 0; id < system.Count; id++)
            {
                TimeZoneInfo zone = system[id];
                for (int year = DateTime.UtcNow.Year; year <= DateTime.UtcNow.Year + 1; year++)
                {
                    var changes = Changes(zone, year);
                    var start = changes.FirstOrDefault(c => c.Delta > 0);
                    var end = changes.FirstOrDefault(c => c.Delta < 0);
                    if (start.Delta != 0 && end.Delta != 0)
                    {
                        rules.Add(new TimeZones.WorldClockDayLightSavingRule { Id = id, DateStart = new DateTime(year, 1, 1), DateEnd = new DateTime(year, 12, 31), TransitionStart = Transition(start.Before), TransitionEnd = Transition(end.Before), Delta = (float)start.Delta });
                    }
                }
                TimeSpan offset = zone.BaseUtcOffset;
                zones.Add(new TimeZones.WorldClockTimeZoneInfo
                {
                    Id = id,
                    UTC = "(UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh\\:mm") + ")",
                    DisplayName = zone.DisplayName,
                    ShortName = zone.Id.Substring(zone.Id.LastIndexOf('/') + 1).Replace('_', ' '),
                    Offset = (int)offset.TotalMinutes,
                    DayLightSaving = rules.Any(r => r.Id == id)
                });
            }
            return (Serialize(zones), Serialize(rules));
        }

        // The changes of a zone's offset in a year: the wall time just before each, and the change in minutes.
        static List<(DateTime Before, double Delta)> Changes(TimeZoneInfo zone, int year)
        {
            var changes = new List<(DateTime, double)>();
            for (var day = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc); day.Year == year; day = day.AddDays(1))
            {
                if (zone.GetUtcOffset(day) == zone.GetUtcOffset(day.AddDays(1))) continue;
                DateTime low = day, high = day.AddDays(1);
                while (high - low > TimeSpan.FromMinutes(1))
                {
                    DateTime middle = low + (high - low) / 2;
                    if (zone.GetUtcOffset(middle) == zone.GetUtcOffset(low)) low = middle; else high = middle;
                }
                TimeSpan before = zone.GetUtcOffset(low);
                changes.Add((DateTime.SpecifyKind(high + before, DateTimeKind.Unspecified), (zone.GetUtcOffset(high) - before).TotalMinutes));
            }
            return changes;
        }

        // The app's rule form, such as "M:03 W:02 DOW:SUNDAY T:02:00:00".
        static string Transition(DateTime time)
        {
            return string.Format(CultureInfo.InvariantCulture, "M:{0:00} W:{1:00} DOW:{2} T:{3:HH:mm:ss}", time.Month, (time.Day - 1) / 7 + 1, time.DayOfWeek.ToString().ToUpperInvariant(), time);
        }

        static string Serialize<T>(List<T> list)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(List<T>)).Serialize(writer, list);
            }
            return text.ToString();
        }
    }
}
