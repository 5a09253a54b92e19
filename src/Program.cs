using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data.OleDb;
using System.Data;

namespace SpiderRates
{
    static class Program
    {
        /// <summary>
        /// This method is the main method.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Settings must be loaded before Start, since the request and all paths read them. No
            // message loop runs yet, so CloseApplication ends the process here.
            if (!File.Exists(Application.StartupPath + @"\IfcSettings.ini"))
            {
                MessageBox.Show("Die Datei 'IfcSettings.ini' wurde nicht gefunden. Ratecodes konnten nicht geladen werden. Bitte wenden sie sich an den Support.", "Hotel-Spider - Fehlermeldung!");
                HotelInterfaceTools.CloseApplication();
            }
            else
            {
                HotSpiderSettings.setConfiguration();
                Start();
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
        /// <summary>
        /// In this method follows the requesting of the rateplan. We write the received new RatePlan.xml back into the .dbf file.
        /// </summary>
        public static void Start()
        {
            try
            {
                // The LOG folder from CONFIG.FPW also receives rates_S.dbf, rates_S.csv and
                // RateCodeOK.dat.
                string path = HotelInterfaceTools.getPath(HotSpiderSettings.localPath, "LOG");
                //message from hotel-spider
                string soap = HotelInterfaceTools.SendRQandGetRS(SpiderRQ.RatePlans(), HotSpiderSettings.ratePlanUrl);
                //save RatePlan response from spider in file (for process tracking)
                XmlDocument doc = new XmlDocument();
                // LoadXml needs the captured response to have a single root; otherwise the
                // exception goes to the catch below.
                doc.LoadXml(soap);
                doc.Save(HotSpiderSettings.ifcPath + "RatePlanAsRS.xml");

                //write RatePlan.xml Response as a file (for process tracking + direct read back in soap variable)
                if (HotelInterfaceTools.RSSuccess(soap).Equals("Success"))
                {
                    soap = HotelInterfaceTools.MakeXmlValid(soap);
                    File.WriteAllText(HotSpiderSettings.ifcPath + "RateCodeInfo.xml", HotelInterfaceTools.ParseRatePlanXML(soap));
                    //Delete double elements from the RateCodeInfo.xml file 
                    HotelInterfaceTools.DeleteDoubleElements(HotSpiderSettings.ifcPath + "RateCodeInfo.xml");

                    //Read back out of the RateCodeInfo.xml file
                    DataSet ds = new DataSet();
                    // ReadXml infers a table named Table with its columns in element order, which
                    // the INSERT list relies on. With no Table elements there is no table, and
                    // Tables[0] throws.
                    ds.ReadXml(HotSpiderSettings.ifcPath + "RateCodeInfo.xml");

                    //Writes data into a .dbf file if oledb and rates are configured with a true bit, and saves afterwards as csv.
                    if (HotSpiderSettings.oleDb.Equals("T") && HotSpiderSettings.rates.Equals("T"))
                    {
                        // Removing the old table first means only this run's rows end up in it.
                        if (File.Exists(path + "rates_S.dbf"))
                            File.Delete(path + "rates_S.dbf");
                        HotelInterfaceTools.CreateDBFTableOleDb(path);

                        //insert values into rates_S
                        HotelInterfaceTools.DataSetIntoDBF(path, "rates_S", ds);

                        HotelInterfaceTools.DataTableToCsv(ds.Tables[0], path + "rates_S.csv");
                        //remove "
                        string file = File.ReadAllText(path + "rates_S.csv");
                        // Strips the quotes that DataTableToCsv put around every value.
                        File.WriteAllText(path + "rates_S.csv", HotelInterfaceTools.ReplaceQuotes(file));
                    }
                    else
                    {
                        HotelInterfaceTools.DataTableToCsv(ds.Tables[0], path + "rates_S.csv");
                        //remove "
                        string file = File.ReadAllText(path + "rates_S.csv");
                        File.WriteAllText(path + "rates_S.csv", HotelInterfaceTools.ReplaceQuotes(file));
                    }
                    File.WriteAllText(path + "RateCodeOK.dat", "Die Hotel-Spider Schnittstelle hat erfolgreich die Preiscodes aktuallisiert.");
                }
                else
                    File.Delete(path + "RateCodeOK.dat");
                MessageBox.Show("Ratecodes wurden geladen.", "Hotel-Spider");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            HotelInterfaceTools.CloseApplication();
        }
    }
}
