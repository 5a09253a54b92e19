// A stand-in for the external OTA rate-plan service, not the service itself: it answers each
// POSTed OTA_HotelRatePlanRQ from an XML data file of hotels, so that SpiderRates runs and is
// tested on this machine. Usage: RatePlanServer.exe PREFIX HOTELS.XML
using System;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace RatePlanServer
{
    static class Program
    {
        static readonly XNamespace Ota = "http://www.opentravel.org/OTA/2003/05";

        static void Main(string[] args)
        {
            XElement hotels = XElement.Load(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("RatePlanServer listens on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement request = XElement.Load(context.Request.InputStream);
                context.Response.ContentType = "application/soap+xml; charset=utf-8";
                using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream))
                    Answer(request, hotels, writer);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Writes the OTA_HotelRatePlanRS for the hotel that the request names: its rate plans when
        /// its password fits, else an Error.
        /// </summary>
        static void Answer(XElement request, XElement hotels, XmlWriter writer)
        {
            string hotelCode = (string)request.Elements(Ota + "RatePlans").Elements(Ota + "RatePlan").Elements(Ota + "HotelRef").Attributes("HotelCode").FirstOrDefault();
            string password = (string)request.Elements(Ota + "POS").Elements(Ota + "Source").Elements(Ota + "RequestorID").Attributes("MessagePassword").FirstOrDefault();
            XElement hotel = hotels.Elements("Hotel").FirstOrDefault(h => (string)h.Attribute("Code") == hotelCode);

            writer.WriteStartElement("OTA_HotelRatePlanRS", Ota.NamespaceName);
            writer.WriteAttributeString("Version", "1.000");
            writer.WriteAttributeString("TimeStamp", DateTime.Now.ToString("s"));
            if (hotel == null)
                WriteError(writer, "3", "392", "Invalid hotel code");
            else if ((string)hotel.Attribute("Password") != password)
                WriteError(writer, "4", "497", "Authorization error");
            else
            {
                writer.WriteElementString("Success", Ota.NamespaceName, "");
                writer.WriteStartElement("RatePlans", Ota.NamespaceName);
                writer.WriteAttributeString("HotelCode", hotelCode);
                foreach (XElement ratePlan in hotel.Elements("RatePlan"))
                {
                    writer.WriteStartElement("RatePlan", Ota.NamespaceName);
                    writer.WriteAttributeString("RatePlanCode", (string)ratePlan.Attribute("Code"));
                    writer.WriteStartElement("Description", Ota.NamespaceName);
                    writer.WriteElementString("Text", Ota.NamespaceName, (string)ratePlan.Attribute("Description"));
                    writer.WriteEndElement();
                    writer.WriteStartElement("SellableProducts", Ota.NamespaceName);
                    foreach (XElement product in ratePlan.Elements("SellableProduct"))
                    {
                        writer.WriteStartElement("SellableProduct", Ota.NamespaceName);
                        writer.WriteAttributeString("InvCode", (string)product.Attribute("InvCode"));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        static void WriteError(XmlWriter writer, string type, string code, string reason)
        {
            writer.WriteStartElement("Errors", Ota.NamespaceName);
            writer.WriteStartElement("Error", Ota.NamespaceName);
            writer.WriteAttributeString("Type", type);
            writer.WriteAttributeString("Code", code);
            writer.WriteString(reason);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
