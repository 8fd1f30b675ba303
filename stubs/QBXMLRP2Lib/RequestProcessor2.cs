// Stand-in for the host's SDK request processor (a COM library of the accounting host, which
// cannot run here). It does the host's part of deleting event subscriptions on a text file named
// by the environment variable QB_SUBSCRIPTIONS: the first line holds the qbXML versions accepted
// for subscriptions, separated by spaces; each further line is one subscription,
// "SubscriberID SubscriptionType".
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace QBXMLRP2Lib
{
    public class RequestProcessor2
    {
        private string subscriptionsPath;

        public void OpenConnection(string appID, string appName)
        {
            // An unset variable or a missing file means the host is not there.
            string path = Environment.GetEnvironmentVariable("QB_SUBSCRIPTIONS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new COMException("The host application could not be found.");
            }
            subscriptionsPath = path;
        }

        public object QBXMLVersionsForSubscription
        {
            get
            {
                string versionsLine = File.ReadLines(subscriptionsPath).FirstOrDefault() ?? "";
                return versionsLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string ProcessSubscription(string request)
        {
            XmlDocument requestDoc = new XmlDocument();
            requestDoc.LoadXml(request);

            XmlDocument responseDoc = new XmlDocument();
            responseDoc.AppendChild(responseDoc.CreateXmlDeclaration("1.0", null, null));
            XmlElement qbXML = responseDoc.CreateElement("QBXML");
            responseDoc.AppendChild(qbXML);
            XmlElement qbXMLMsgsRs = responseDoc.CreateElement("QBXMLSubscriptionMsgsRs");
            qbXML.AppendChild(qbXMLMsgsRs);

            var lines = File.ReadAllLines(subscriptionsPath).ToList();
            foreach (XmlElement subscriptionDelRq in requestDoc.GetElementsByTagName("SubscriptionDelRq"))
            {
                string subscriberID = subscriptionDelRq["SubscriberID"].InnerText;
                string subscriptionType = subscriptionDelRq["SubscriptionType"].InnerText;

                // The versions line is never a subscription, so the search starts after it.
                int found = lines.FindIndex(1, line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .SequenceEqual(new[] { subscriberID, subscriptionType }));

                XmlElement subscriptionDelRs = responseDoc.CreateElement("SubscriptionDelRs");
                qbXMLMsgsRs.AppendChild(subscriptionDelRs);
                if (found >= 0)
                {
                    lines.RemoveAt(found);
                    File.WriteAllLines(subscriptionsPath, lines);
                    subscriptionDelRs.SetAttribute("statusCode", "0");
                    subscriptionDelRs.SetAttribute("statusSeverity", "Info");
                    subscriptionDelRs.SetAttribute("statusMessage", "The subscription was deleted.");
                }
                else
                {
                    // 3120: the subscription does not exist.
                    subscriptionDelRs.SetAttribute("statusCode", "3120");
                    subscriptionDelRs.SetAttribute("statusSeverity", "Error");
                    subscriptionDelRs.SetAttribute("statusMessage", "No such subscription was found.");
                }
            }
            return responseDoc.OuterXml;
        }
    }
}
