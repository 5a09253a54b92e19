using System;
using System.IO;
using System.Windows.Forms;

namespace SpiderRates
{
    /// <summary>
    /// Process-wide settings: the defaults here are overwritten by setConfiguration before any
    /// request or path is built. Flags are "T"/"F" strings compared exactly, so "t" or "true" count
    /// as off.
    /// </summary>
    class HotSpiderSettings
    {
        /// <summary>
        /// This variable defines the local path where the CONFIG.FPW + .dbf + .log lies
        /// </summary>
        public static string localPath = @"C:\HoRes8\Hotel\";
        /// <summary>
        /// Both paths are joined to file names directly, so they must end with a backslash.
        /// </summary>
        public static string ifcPath = @"C:\HoRes8\Hotel\ifc\internet\spider\";
        /// <summary>
        /// With the variables updates, rates and reservations one can define if the OTA application should
        /// request the following data from Hotel-Spider.
        /// </summary>
        public static string oleDb = "F";
        public static string updates = "F";
        public static string rates = "F";
        public static string reservations = "F";
        /// <summary>
        /// With the variables dBaseIV and vfp, the programmer determines in wich format he wants to write the .dbf file
        /// </summary>
        public static string dBaseIV = "F";
        public static string vfp = "T";
        /// <summary>
        /// The variables provider, vfpProvider, extProperties and extended are determined by the chosen bits of dBaseIV and vfp
        /// </summary>
        //For .dbf-files it is Extended Propertoies = dBase IV; 
        public static string provider = "Microsoft.Jet.OLEDB.4.0";
        public static string extProperties = "dBASE IV;";
        //For .dbf-files it is vfpProvider = VFPOLEDB
        public static string vfpProvider = "VFPOLEDB";
        /// <summary>
        /// This is appended right after the folder in Data Source, so a value that is set must
        /// start with ';'.
        /// </summary>
        public static string extended = "";
        /// <summary>
        /// This block of variables concerns the XML configuration.
        /// </summary>
        public static string requestorID = "Lordalia";
        public static string messagePassword = "<message-password>";
        public static string id_context = "HoRes";
        public static string companyName = "Lordalia Hotelsoftware";
        /// <summary>
        /// Empty until set from the ini. hotelName is sent both as the RequestorID ID and as
        /// HotelName.
        /// </summary>
        public static string hotelCode = "";
        public static string hotelName = "";
        /// <summary>
        /// The password sent as MessagePassword and the booking channel of the integrator.
        /// </summary>
        public static string password = "<message-password>";
        public static string bookingChannel = "4";
        /// <summary>
        /// The address of the OTA rate-plan service that Start posts the request to.
        /// </summary>
        public static string ratePlanUrl = @"https://extranet.hotel-spider.ch/ota/OTA_HotelRatePlanRQ/2014A";

        /// <summary>
        /// This method sets the whole necessary configuration
        /// </summary>
        public static void setConfiguration()
        {
            // Reads key=value lines. Keys match exactly and case-sensitively, with no spaces
            // around '=', and unknown lines are skipped. An empty value keeps the default, except
            // for companyName.
            String[] substring = null;
            string line;

            // Main checks that this file exists before calling.
            using (StreamReader file = new StreamReader(Application.StartupPath + @"\IfcSettings.ini"))
            while ((line = file.ReadLine()) != null)
            {
                // Only the text between the first and second '=' is kept, so values must not
                // contain '='. A known key without '=' throws.
                substring = line.Split('=');
                switch (substring[0])
                {
                    case "localPath":
                        if (!substring[1].Equals(""))
                        {
                            localPath = substring[1];
                        }
                        break;
                    // The ini key is itfcPath, while the field is ifcPath.
                    case "itfcPath":
                        if (!substring[1].Equals(""))
                        {
                            ifcPath = substring[1];
                        }
                        break;
                    case "password":
                        if (!substring[1].Equals(""))
                            password = substring[1];
                        break;
                    case "oleDb":
                        if (!substring[1].Equals(""))
                            oleDb = substring[1];
                        break;
                    case "updates":
                        if (!substring[1].Equals(""))
                            updates = substring[1];
                        break;
                    case "rates":
                        if (!substring[1].Equals(""))
                            rates = substring[1];
                        break;
                    case "reservations":
                        if (!substring[1].Equals(""))
                            reservations = substring[1];
                        break;
                    case "dBaseIV":
                        if (!substring[1].Equals(""))
                            dBaseIV = substring[1];
                        break;
                    case "Visual Foxpro":
                        if (!substring[1].Equals(""))
                            vfp = substring[1];
                        break;
                    case "Provider":
                        if (!substring[1].Equals(""))
                            provider = substring[1];
                        break;
                    case "Extended Properties":
                        if (!substring[1].Equals(""))
                            extProperties = substring[1];
                        break;
                    case "ProviderVFP":
                        if (!substring[1].Equals(""))
                            vfpProvider = substring[1];
                        break;
                    case "Extended":
                        if (!substring[1].Equals(""))
                            extended = substring[1];
                        break;
                    case "requestorID":
                        if (!substring[1].Equals(""))
                            requestorID = substring[1];
                        break;
                    case "messagePassword":
                        if (!substring[1].Equals(""))
                            messagePassword = substring[1];
                        break;
                    case "id_context":
                        if (!substring[1].Equals(""))
                            id_context = substring[1];
                        break;
                    case "companyName":
                        // Takes even an empty value, unlike the other keys.
                        companyName = substring[1];
                        break;
                    case "hotelCode":
                        if (!substring[1].Equals(""))
                            hotelCode = substring[1];
                        break;
                    case "hotelName":
                        if (!substring[1].Equals(""))
                            hotelName = substring[1];
                        break;
                    case "bookingChannel":
                        if (!substring[1].Equals(""))
                            bookingChannel = substring[1];
                        break;
                    case "ratePlanUrl":
                        if (!substring[1].Equals(""))
                            ratePlanUrl = substring[1];
                        break;
                }
            }
        }
    }
}
