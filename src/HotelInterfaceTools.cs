using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace SpiderRates
{
    /// <summary>
    /// Static helpers for one rate-plan run: logging, HTTP exchange, response checks, XML reshaping
    /// and dBase/CSV output. Most failures show a message box and end the process through
    /// CloseApplication.
    /// </summary>
    class HotelInterfaceTools
    {
        /// <summary>
        /// This method builds the TimeStamp for OTA standard
        /// </summary>
        /// <returns></returns>
        public static string TimeStamp()
        {
            // The "s" format gives yyyy-MM-ddTHH:mm:ss in local time, with no zone offset and no
            // fractions.
            return String.Format("{0:s}", DateTime.Now);
        }

        /// <summary>
        /// This method writes the given message in the local Log-File
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteLog(string msg)
        {
            try
            {
                // The folder comes from the Default line of CONFIG.FPW. If getPath yields null,
                // concatenation treats it as empty and the log goes to spider.Log in the working
                // directory.
                using (StreamWriter w = File.AppendText(getPath(HotSpiderSettings.localPath, "LOG") + "spider.Log"))
                {
                    w.WriteLine(DateTime.Now + ", " + msg);
                }
            }
            catch (IOException)
            {
                // Only IOException is handled here; any other exception, such as missing access
                // rights, reaches the caller.
                MessageBox.Show("Ein Problem beim Schreiben in die Log-Datei ist aufgetreten. Bitte wenden sie sich an den Support.", "Hotel-Spider - Fehlermeldung!");
                CloseApplication();
            }
        }

        /// <summary>
        /// This method checks if the RS was successful.
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static string RSSuccess(string xmlString)
        {
            // status ends the scan at the first Success element, so a later Error or text cannot
            // overwrite the result.
            bool status = true;
            string xmlresult = "";
            // Null input returns an empty string, which callers treat as not successful.
            if (xmlString != null)
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xmlString)))
                {
                    try
                    {
                        while (reader.Read() && status)
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Success"))
                            {
                                xmlresult = reader.Name;
                                status = false;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Error"))
                            {
                                // An Error element only records its name and the scan goes on, so
                                // a Success further on still wins.
                                xmlresult = reader.Name;
                            }
                            //if node type is Text it holds the ErrorCode
                            if (reader.NodeType == XmlNodeType.Text)
                            {
                                // Text nodes have an empty Name, so this stores just the text. Any
                                // text read before Success is overwritten by it. Without Success,
                                // the last text in the response is returned, for example an error
                                // code.
                                xmlresult = reader.Name + reader.Value;
                            }
                        }
                    }
                    catch (XmlException xmlEx)
                    {
                        MessageBox.Show("Aktueller Preiscode wurde nicht aktuallisiert. Bitte versuchen sie es später erneut. Wenn das Problem weiterhin auftritt, dann wenden sie sich bitte an den Support. RuntimeError: " + xmlEx + "SpiderRates-Meldung: " + xmlresult, "Hotel-Spider - Fehlermeldung!");
                        CloseApplication();
                    }
                }
            }
            return xmlresult;
        }

        /// <summary>
        /// This method closes correctly the application depending on the source
        /// </summary>
        public static void CloseApplication()
        {
            // Inside Application.Run, Exit closes the forms and returns to the caller, which keeps
            // running. Before Run there is no loop, so the process ends at once with exit code 1.
            // Main and Start call this at that stage.
            if (Application.MessageLoop)
            {
                Application.Exit();
            }
            else
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// This method deletes the first line of the XML-File.
        /// </summary>
        /// <param name="path"></param>
        public static void prepaireXMLforString(string path)
        {
            // Drops the first line whatever it holds; DeleteDoubleElements relies on it being the
            // declaration that XDocument.Save writes. A one-line file ends up empty.
            string[] arrayLine = File.ReadAllLines(path);
            File.WriteAllLines(path, arrayLine.Skip(1).ToArray());
        }

        /// <summary>
        /// This method makes the XMLstring valid for the xsd check.
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static string MakeXmlValid(string xmlString)
        {
            // The prepended declaration must be the first thing in the text, so the input must not
            // carry its own. The single InternetData root lets XmlReader read the text as one
            // document.
            return "<?xml version=\"1.0\"?> <InternetData> " + xmlString + " </InternetData>";
        }

        /// <summary>
        /// This method gets the kind of path required from the CONFIG.FPW
        /// DBF-folder: Default + \dbf\
        /// Log-folder: Default + \ifc\internet\spider\
        /// </summary>
        /// <param name="configPath"></param>
        /// <param name="kindOfPath"></param>
        /// <returns></returns>
        public static string getPath(string configPath, string kindOfPath)
        {
            // Scans CONFIG.FPW for lines "Default=<folder>"; if several exist, the last one wins.
            // Only DBF and LOG in the three spellings shown are recognised. Any other kind, or a
            // file with no Default line, returns null.
            String soughtPath = null;
            String[] substring = null;
            string line;

            string path = configPath + "CONFIG.FPW";

            if (File.Exists(path))
            {
                StreamReader file = new StreamReader(path);
                while ((line = file.ReadLine()) != null)
                {
                    // Only the text between the first and second '=' is used, and a Default line
                    // without '=' throws.
                    substring = line.Split('=');

                    if (substring[0] == "Default")
                    {
                        if (kindOfPath.Equals("DBF") || kindOfPath.Equals("dbf") || kindOfPath.Equals("Dbf"))
                        {
                            soughtPath = substring[1] + "\\dbf\\";
                        }
                        else if (kindOfPath.Equals("LOG") || kindOfPath.Equals("log") || kindOfPath.Equals("Log"))
                        {
                            soughtPath = substring[1] + "\\ifc\\internet\\spider\\";
                        }
                    }
                }
                file.Close();
            }
            else
            {
                // Without a message loop the process ends here; with one, null is returned.
                MessageBox.Show("Die Datei: " + path + " wurde nicht gefunden. Wenden sie sich bitte an den Support.", "Hotel-Spider - Fehlermeldung!");
                CloseApplication();
            }
            return soughtPath;
        }

        /// <summary>
        /// This method first sends the RQ soap envelop to the given URL and then it receives the response...
        /// </summary>
        /// <param name="soap"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string SendRQandGetRS(string soap, string uri)
        {
            // Posts the SOAP text and returns the response re-serialised as text. Errors from
            // GetRequestStream and GetResponse are not caught here and reach the caller.
            var webRequest = (HttpWebRequest)WebRequest.Create(uri);

            webRequest.ContentType = "application/soap+xml;";
            webRequest.Method = "POST";

            using (Stream stream = webRequest.GetRequestStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    try
                    {
                        writer.Write(soap);
                    }
                    catch (WebException e)
                    {
                        MessageBox.Show("Eine Verbindung mit dem Internet konnte nicht aufgebaut werden. Fehler: " + e, "Hotel-Spider - Fehlermeldung!");
                        CloseApplication();
                    }
                }
            }

            var webResponse = webRequest.GetResponse();

            Stream dataStream = webResponse.GetResponseStream();
            XmlTextReader reader = new XmlTextReader(dataStream);
            // A DOCTYPE in the response raises an XmlException, which is handled below.
            reader.DtdProcessing = DtdProcessing.Prohibit;

            // Captures response into sb
            StringBuilder sb = new StringBuilder();
            try
            {
                reader.Read();
                while (!reader.EOF)
                {
                    // ReadOuterXml returns an element with all its content and moves past it, so
                    // its children are not visited one by one; on any other node it returns ""
                    // and moves to the next node.
                    sb.AppendLine(reader.ReadOuterXml());
                }
            }
            catch (XmlException xmlEx)
            {
                MessageBox.Show("Beim Empfang der Preiscodes von Hotel-Spider ist ein Fehler aufgetreten. Bitte versuchen sie es später erneut. Wenn das Problem weiterhin auftritt, dann wenden sie sich bitte an den Support. RuntimeError: " + xmlEx, "Hotel-Spider - Fehlermeldung!");
                CloseApplication();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Extracts the rate codes out of the RatePlan response given by Hotel-Spider.
        /// For every SellableProduct a Table element is written that holds the rate plan code,
        /// the last text of the rate plan, the currency and the empty tier fields.
        /// Example:
        /// <Table>
        ///     <ra_ratcode>xy</ra_ratcode>
        ///     <ra_priced>xy</ra_priced>
        ///     <ra_curency>EUR</ra_curency>
        ///     <ra_ratier />
        ///     <ra_ratierd />
        /// </Table>
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static string ParseRatePlanXML(string xmlString)
        {
            // Turns the wrapped response into OnlineData/Table XML. The flags track the region:
            // text is collected only after a RatePlan start and before its SellableProducts.
            StringBuilder sb = new StringBuilder();
            bool inRatePlan = false;
            bool inSellableProducts = false;
            // Variables needed for given xml parse
            string ratePlanCode = "";
            // ratePlanCode and ratePlanText are never reset, so every Table carries the last
            // RatePlanCode and text seen before its end tag. The products of one plan therefore
            // produce identical Tables, which DeleteDoubleElements removes. The currency must fit
            // the CHAR(4) Ra_curency column.
            String currencyCode = "EUR"; //missing, in RatePlanRS.xml the sub node CurrencyCodes is empty.
            String rtp_ratier = ""; //missing, maybe in the future, if we get an reservation from spider
            String rtp_ratierd = ""; //missing, maybe in the future, if we get an reservation from spider
            string ratePlanText = "";

            using (XmlReader reader = XmlReader.Create(new StringReader(xmlString)))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // The output starts directly with OnlineData, which DeleteDoubleElements later
                // loads from the file.
                settings.OmitXmlDeclaration = true;//Avoids missing xml in main file...
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    try
                    {
                        writer.WriteStartElement("OnlineData");
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name == "SellableProduct")
                                {
                                    // The Table is opened at the start tag but filled and closed
                                    // at the end tag, or at once for an empty element, once the
                                    // code and text from the preceding RatePlan are known.
                                    writer.WriteStartElement("Table");
                                }
                                switch (reader.Name)
                                {
                                    case "RatePlan":
                                        inRatePlan = true;
                                        inSellableProducts = false;
                                        break;
                                    case "SellableProducts":
                                        inSellableProducts = true;
                                        inRatePlan = false;
                                        break;
                                }
                                //get all attributes (needed in case we read RatePlan-File where attributes are written like that)
                                //access all Attribute nodes one-by-one
                                if (reader.HasAttributes)
                                {
                                    for (int i = 0; i < reader.AttributeCount; i++)
                                    {
                                        reader.MoveToAttribute(i);//Moves to the attribute specified.
                                        switch (reader.Name)
                                        {
                                            case "RatePlanCode":
                                                ratePlanCode = reader.Value;
                                                break;
                                            case "InvCode":
                                                break;
                                            case "ID":
                                                break;
                                        }

                                    }
                                    // MoveToAttribute changed Name and NodeType. Returning to the
                                    // element keeps the checks below, and the next Read, working
                                    // from the element.
                                    reader.MoveToElement();
                                }
                            }
                            // Each text node overwrites ratePlanText, so the last text inside the
                            // RatePlan before SellableProducts wins.
                            if (reader.NodeType == XmlNodeType.Text)
                            {
                                if (inRatePlan)
                                {
                                    ratePlanText = reader.Value;
                                }
                            }

                            if ((reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement) && reader.Name.Equals("SellableProduct"))
                            {
                                writer.WriteStartElement("ra_ratcode");
                                // WriteString escapes &, < and >, and DataSet.ReadXml restores
                                // them.
                                writer.WriteString(ratePlanCode);
                                writer.WriteEndElement();
                                writer.WriteStartElement("ra_priced");
                                writer.WriteString(ratePlanText);
                                writer.WriteEndElement();

                                writer.WriteStartElement("ra_curency");
                                writer.WriteString(currencyCode);
                                writer.WriteEndElement();
                                writer.WriteStartElement("ra_ratier");
                                writer.WriteString(rtp_ratier);//muss leer bleiben!
                                writer.WriteEndElement();
                                writer.WriteStartElement("ra_ratierd");
                                writer.WriteString(rtp_ratierd);//muss leer bleiben!
                                writer.WriteEndElement();

                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                    }
                    catch (XmlException xmlEx)
                    {
                        // Without a message loop the process ends here; otherwise the partial XML
                        // is returned.
                        MessageBox.Show("Beim Bearbeiten der Preiscodes von Hotel-Spider ist ein Fehler aufgetreten. Bitte versuchen sie es später erneut. Wenn das Problem weiterhin auftritt, dann wenden sie sich bitte an den Support. RuntimeError: " + xmlEx, "Hotel-Spider - Fehlermeldung!");
                        CloseApplication();
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// At each level, keeps only the first of any deep-equal siblings and rebuilds the kept
        /// elements with their children filtered the same way. Comparison uses the unfiltered
        /// nodes, so two elements that differ only by a repeated child both stay. Node types
        /// without a case, such as a DOCTYPE, are dropped. Each node is compared with all earlier
        /// siblings, so 1,000 Tables take about 500,000 deep comparisons.
        /// </summary>
        private static IEnumerable<XNode> FilterDuplicates(IEnumerable<XNode> nodes)
        {
            foreach (XNode node in nodes.Where(n => !n.NodesBeforeSelf().Any(s => XNode.DeepEquals(n, s))))
                switch (node.NodeType)
                {
                    case XmlNodeType.Element:
                        XElement elNode = node as XElement;
                        // Attributes are copied unchanged; only the child nodes are filtered.
                        yield return new XElement(elNode.Name, elNode.Attributes(), FilterDuplicates(elNode.Nodes()));
                        break;
                    case XmlNodeType.Text:
                        yield return new XText(node as XText);
                        break;
                    case XmlNodeType.CDATA:
                        yield return new XCData(node as XCData);
                        break;
                    case XmlNodeType.Comment:
                        yield return new XComment(node as XComment);
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        yield return new XProcessingInstruction(node as XProcessingInstruction);
                        break;
                }
        }

        /// <summary>
        /// Rewrites the file in place. Save adds a declaration line, and the last call strips it
        /// again, so the file starts with OnlineData as before.
        /// </summary>
        public static void DeleteDoubleElements(string file)
        {
            XDocument doc = XDocument.Load(file);
            XDocument filtered = new XDocument(FilterDuplicates(doc.Nodes()));
            filtered.Save(file);
            prepaireXMLforString(file); //Needed to delete the first line of the prepaired xml string 
        }

        /// <summary>
        /// This method creates the .dbf-file out of a dataset. It is needed that the .dbf-file already exists!
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dataSet"></param>
        public static void DataSetIntoDBF(string path, string fileName, DataSet dataSet)
        {

            // The .dbf must already exist; CreateDBFTableOleDb makes it. Data Source is the
            // folder, and fileName is the table name.
            if (File.Exists(path + fileName + ".dbf"))
            {
                string connectionString = "Provider=" + HotSpiderSettings.vfpProvider + ";Data Source=" + path + HotSpiderSettings.extended;

                using (OleDbConnection connection = new OleDbConnection(connectionString))
                using (OleDbCommand command = connection.CreateCommand())
                {
                    try
                    {
                        connection.Open();
                        //Insert the rows of the data set into the table
                        foreach (DataRow row in dataSet.Tables[0].Rows)
                        {
                            //insert in table
                            string insert = "INSERT INTO " + fileName + " (ra_ratcode,ra_priced,ra_curency,ra_ratier,ra_ratierd) VALUES (";
                            // The command is reused for every row, so the previous row's
                            // parameters are cleared first.
                            command.Parameters.Clear();
                            // The column list is fixed while the markers follow the DataSet's
                            // column count. Both must be five and in the same order, for example
                            // VALUES (?,?,?,?,?).
                            for (int i = 0; i < dataSet.Tables[0].Columns.Count; i++)
                            {
                                insert = insert + "?,";
                                // OLE DB binds ? markers by position, so the names are ignored and
                                // the order of the Add calls is what counts. Every value is sent
                                // as text; DBNull becomes "".
                                command.Parameters.AddWithValue("@p" + i, row[dataSet.Tables[0].Columns[i].ToString()].ToString());
                            }
                            //remove last signs
                            insert = insert.Substring(0, insert.Length - 1) + ")";
                            command.CommandText = insert;
                            command.ExecuteNonQuery();
                        }

                    }
                    catch (OleDbException ex)
                    {
                        // An insert error stops the remaining rows, and the method then returns
                        // normally without ending the process.
                        MessageBox.Show("Fehler beim Schreiben in die rates_S.dbf Datei: " + ex, "Hotel-Spider");
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            else
            {
                MessageBox.Show("Die Datei " + fileName + " fehlt. Bitte wenden sie sich an den Support.", "Hotel-Spider - Fehlermeldung!");
                CloseApplication();
            }

        }

        /// <summary>
        /// This method gets the connection string
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string GetConnection(string path)
        {
            // This is the Jet variant for dBase IV. Data Source names the folder whose .dbf files
            // act as tables.
            return @"Provider=" + HotSpiderSettings.provider + ";Data Source=" + path + ";Extended Properties=" + HotSpiderSettings.extProperties;
        }

        /// <summary>
        /// This method escapes ' to '' what is needed because ' ends a sql-command.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ReplaceEscape(string str)
        {
            // For example, it's becomes it''s.
            return str.Replace("'", "''");
        }

        /// <summary>
        /// This method removes every " from a string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ReplaceQuotes(string str)
        {
            // For example, "A","B" becomes A,B. Values must contain no commas afterwards, or a
            // field splits in two.
            return str.Replace("\"", "");
        }

        /// <summary>
        /// This method converts our given data table to a .csv-file
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="filePath"></param>
        public static void DataTableToCsv(DataTable dataTable, string filePath)
        {
            // The first line holds the column names, and each row follows with every value in
            // double quotes. The trailing comma of each line becomes a line break, so columns a,b
            // and a row 1,2 give a,b then "1","2". A table with no columns makes Length - 1
            // negative, and Replace throws.
            StringBuilder fileContent = new StringBuilder();

            foreach (var col in dataTable.Columns)
            {
                fileContent.Append(col.ToString() + ",");
            }

            fileContent.Replace(",", Environment.NewLine, fileContent.Length - 1, 1);

            foreach (DataRow dr in dataTable.Rows)
            {
                foreach (var column in dr.ItemArray)
                {
                    fileContent.Append("\"" + column.ToString() + "\",");
                }
                fileContent.Replace(",", Environment.NewLine, fileContent.Length - 1, 1);
            }
            
            File.WriteAllText(filePath, fileContent.ToString());
        }

        /// <summary>
        /// This method creates the rates_S dbf table in the given path with the names + datatype of its columns.
        /// </summary>        
        /// <param name="path"></param>
        public static void CreateDBFTableOleDb(string path)
        {
            // Creates the rates_S table in the folder path; Start deletes any old rates_S.dbf
            // first. The column order must match the INSERT list in DataSetIntoDBF.
            String connectionString = "Provider=" + HotSpiderSettings.vfpProvider + "; Data Source=" + path + HotSpiderSettings.extended;

            using (OleDbConnection connection = new OleDbConnection(connectionString))
            using (OleDbCommand command = connection.CreateCommand())
            {
                try
                {
                    connection.Open();
                    command.CommandText = @"CREATE TABLE [rates_S] " +
                            "([Ra_ratcode] CHAR(35) NOT NULL, " +
                            "[Ra_priced] CHAR(30) NOT NULL, " +
                            "[Ra_curency] CHAR(4) NOT NULL, " +
                            "[Ra_ratier] CHAR(35) NOT NULL, " +
                            "[Ra_ratierd] CHAR(30) NOT NULL)";
                    command.ExecuteNonQuery();
                    connection.Dispose();
                }
                catch (OleDbException ex)
                {
                    // Errors are only reported here. The caller goes on, and DataSetIntoDBF checks
                    // the file itself.
                    MessageBox.Show("Fehler beim Erzeugen der rates_S.dbf Datei: " + ex, "Hotel-Spider");
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }
}
