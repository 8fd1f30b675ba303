/*
 * Hides its own console window, opens a connection to the QuickBooks qbXML request processor and
 * removes event subscriptions for the Data and UI types, then exits with a status code.
 * UnsubscribeForEvents takes the last entry of the processor's subscription qbXML versions. For
 * each type, it has GetSubscriptionDeleteXML build a SubscriptionDelRq, which uses
 * GetXMLVersionForServer to format the version. It reads the status attributes from each
 * SubscriptionDelRs reply and folds them into a single result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Xml;

namespace EvenUnsubscriber
{
    public class Program
    {
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main(string[] args)
        {
            var window = GetConsoleWindow();
            // The window is hidden before any work starts, so no console is visible while the
            // unsubscribe runs.
            ShowWindow(window, SW_HIDE);

            // The returned code becomes the process exit code: 0 success, 1 failure, 2 processor
            // unavailable, 3120 subscription not found.
            int exitStatus = UnsubscribeForEvents(new List<QBSubscriptionType>() { QBSubscriptionType.Data, QBSubscriptionType.UI }, false, "", "Sample Integration Engine for use with QuickBooks");
            Environment.Exit(exitStatus);
        }

        /// <summary>
        /// When bSilent is true, reply status codes are not inspected, so the result stays 0 unless
        /// an exception occurs.
        /// </summary>
        private static int UnsubscribeForEvents(List<QBSubscriptionType> subTypes, bool bSilent, string errorLogPath, string strAppName)
        {
            //return value for UnsubscribeForEvents
            //0=successful, 1=failed, 2=HostApp not installed, 3120=Subscription doesn't exist (ie already uninstalled)
            int retVal = 0;

            QBXMLRP2Lib.RequestProcessor2 sessionManager;

            try
            {
                sessionManager = new QBXMLRP2Lib.RequestProcessor2();
                sessionManager.OpenConnection("", strAppName);

                Array arrXMLVersions = (Array)sessionManager.QBXMLVersionsForSubscription;
                // Uses the last element of the version array; an empty array throws here and the
                // catch turns that into 2.
                string xmlVersion = arrXMLVersions.GetValue(arrXMLVersions.Length - 1).ToString();

                foreach (QBSubscriptionType subType in subTypes)
                {
                    // Each type is sent as its own request, so the loop makes one round trip per
                    // list entry, in list order.
                    string strResponse = sessionManager.ProcessSubscription(GetSubscriptionDeleteXML(subType, xmlVersion));

                    XmlDocument unsubscribeResp = new XmlDocument();
                    unsubscribeResp.LoadXml(strResponse);

                    // If the reply lacks a SubscriptionDelRs element, Item(0) is null and the next
                    // line throws, which yields 2.
                    XmlNodeList qbxmlList = unsubscribeResp.GetElementsByTagName("SubscriptionDelRs");
                    //Check the resulting statusMessage
                    XmlAttributeCollection attributes = qbxmlList.Item(0).Attributes;
                    string statusCode = attributes.GetNamedItem("statusCode").Value;
                    string statusSeverity = attributes.GetNamedItem("statusSeverity").Value;
                    string statusMessage = attributes.GetNamedItem("statusMessage").Value;

                    // A failure from any subscription type gives 1, whatever the other type
                    // returns; 3120 is kept only while no type has failed.
                    if (statusCode != "0" && bSilent == false)
                    {
                        // Example: Data replies 3120 and UI replies 0, giving 3120; if Data
                        // replies 500, retVal becomes 1 and a later 3120 leaves it at 1.
                        if (statusCode == "3120" && retVal != 1)
                        {
                            // Convert.ToInt16("3120") gives 3120.
                            retVal = Convert.ToInt16(statusCode);
                        }
                        else
                        {
                            retVal = 1;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception lands here, including a failed COM creation, a failed connection
                // or an unexpected reply shape.
                retVal = 2; //QBSubscriptions not available
                sessionManager = null;
            }
            return retVal;
        }

        private static void WriteToErrorLog(string errorLogPath, string errorMessage)
        {
            if (string.IsNullOrEmpty(errorLogPath))
            {
                // With no path given, the log goes next to the running assembly.
                errorLogPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\errorlog.txt";
            }
            //check if file exists
            if (File.Exists(errorLogPath))
            {
                // WriteAllText replaces any earlier contents, so only the latest message is kept.
                File.WriteAllText(errorLogPath, errorMessage);
                // Write a string to a file.
            }
            else
            {
                //if doesnt exist then create
                File.Create(errorLogPath).Dispose();
                File.WriteAllText(errorLogPath, errorMessage); //write to file
            }
        }


        private enum QBSubscriptionType
        {
            Data = 0,
            UI = 1,
            UIExtension = 2
        }

        private static string GetSubscriptionDeleteXML(QBSubscriptionType subscriptionType, string strXMLVersion)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            // The version goes into the qbxml processing instruction's version attribute, for
            // example version="13.0".
            doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"" + GetXMLVersionForServer(strXMLVersion) + "\""));

            XmlElement qbXML = doc.CreateElement("QBXML");
            doc.AppendChild(qbXML);

            XmlElement qbXMLMsgsRq = doc.CreateElement("QBXMLSubscriptionMsgsRq");
            qbXML.AppendChild(qbXMLMsgsRq);

            XmlElement SubscriptionDelRq = doc.CreateElement("SubscriptionDelRq");
            qbXMLMsgsRq.AppendChild(SubscriptionDelRq);
            SubscriptionDelRq.AppendChild(doc.CreateElement("SubscriberID")).InnerText = "{00000000-0000-0000-0000-000000000000}";
            // The enum name is the element text, so Data gives "Data" and UI gives "UI".
            SubscriptionDelRq.AppendChild(doc.CreateElement("SubscriptionType")).InnerText = subscriptionType.ToString();

            return doc.OuterXml;
        }


        private static string GetXMLVersionForServer(string strXMLVersion)
        {
            string strResponseQBXMLVersion = null;
            string strCountry = ""; //"US" or "CA" or "UK" or "AU" or "" <-for US
            try
            {
                //Determine the environment and convert the version to be consistent
                //with the host environment

                //Get the qbXML version
                strResponseQBXMLVersion = strXMLVersion;
                // A bare major version gets a minor part: "13" becomes "13.0", while "13.0" is
                // left unchanged.
                if (!strResponseQBXMLVersion.Contains("."))
                {
                    strResponseQBXMLVersion += ".0";
                }

                // The country prefix is put before the version for every setting except "US".
                if (strCountry != "US")
                {
                    //Insert the environment prefix to make it a valid version
                    //for the foreign environment
                    strResponseQBXMLVersion = strCountry + strResponseQBXMLVersion;
                }
            }
            catch (Exception ex)
            {
                // A null input throws at Contains; the caller then receives this error text in
                // place of a version and embeds it as given.
                return "<ERROR><MESSAGE>GetsXMLVersionForServer: " + ex.Message + "</MESSAGE><STACKTRACE>" + ex.StackTrace + "</STACKTRACE></ERROR>";
            }
            return strResponseQBXMLVersion;
        }

    }
}
