/*
 * Builds the OTA_HotelRatePlanRQ request text that Program.Start posts to the configured rate-plan
 * URL. It fills in a fresh timestamp and the hotel name, code and password, which
 * HotSpiderSettings.setConfiguration reads from IfcSettings.ini, so it must be called after the
 * settings are loaded.
 */
using System;

namespace SpiderRates
{
    class SpiderRQ
    {
        /// <summary>
        /// This method builds the SOAP envelop for the RateCodes
        /// </summary>
        /// <returns></returns>
        public static string RatePlans()
        {
            // The hotel name fills both the RequestorID ID and the HotelName attribute. TimeStamp
            // gives local time in sortable yyyy-MM-ddTHH:mm:ss form, with no zone offset.
            string soap =
                 "<OTA_HotelRatePlanRQ PrimaryLangID=\"en\" TimeStamp=\"" + HotelInterfaceTools.TimeStamp() + "\"" + // 2012-03-14T09:10:21+01:00S
                    "\r\n    Target=\"Production\" Version=\"1.000\"" +
                    "\r\n    xmlns=\"http://www.opentravel.org/OTA/2003/05\"" +
                    "\r\n    xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                    "\r\n    xsi:schemaLocation=\"http://www.opentravel.org/OTA/2003/05 OTA_HotelRatePlanRQ.xsd\">" +
                    "\r\n    <POS>" +
                    "\r\n        <Source>" +
                    "\r\n            <RequestorID ID=\"" + HotSpiderSettings.hotelName + "\" MessagePassword=\"" + HotSpiderSettings.password + "\"></RequestorID>" +
                    "\r\n        </Source>" +
                    "\r\n    </POS>" +
                    "\r\n    <RatePlans>" +
                    "\r\n        <RatePlan>" +
                    "\r\n            <HotelRef HotelCode=\"" + HotSpiderSettings.hotelCode + "\" HotelName=\"" + HotSpiderSettings.hotelName + "\" />" +
                    "\r\n        </RatePlan>" +
                    "\r\n    </RatePlans>" +
                    "\r\n</OTA_HotelRatePlanRQ>";

            return soap;
        }
    }
}
