/*
 * Builds a SOAP request describing the client's platform, Silverlight and OS versions, locale,
 * brand, distributor and browsers, and posts it asynchronously to a management web service.
 * PostClientRequest runs GetClientConfig first because PostClientInfo reads the shared static
 * clientXMLRequest that GetClientConfig fills. An empty string in that field means nothing is
 * sent. The post then runs through two callbacks: RequestProceed writes the body once the request
 * stream is ready and asks for the response, and ReadCallback receives it.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.PlatformExtension;
using System.Security.Cryptography;
using System.Globalization;
using System.Windows.Browser;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Class to Log Implicit Requests.
    /// </summary>
    static class LogClientInfo
    {
        // Strings for Http Post requests
        static private String clientXMLRequest = String.Empty;
        /// <summary>
        /// Together with the SOAPAction header set in PostClientInfo, these follow the SOAP 1.1
        /// HTTP binding: a text/xml body sent by POST.
        /// </summary>
        const String contentType = "text/xml; charset=utf-8";
        const String postType = "POST";
        const String soapAction = "Microsoft.Msn.Everywhere.ManagementService/CheckForUpdates";

        static private String mgmtServiceURL = "https://mgmt.example/ManagementWebService/managementservice.asmx";

        // Implicit post for Client Config
        static internal void PostClientRequest()
        {
            // Order matters: PostClientInfo only sends whatever GetClientConfig has just stored in
            // clientXMLRequest.
            GetClientConfig();
            PostClientInfo();
        }
      
        // Asynchronous Http Post of the client info to the backend service
        static private void PostClientInfo()
        {
            // Nothing is posted when GetClientConfig found missing data or an invalid UAC, so an
            // empty body is never sent.
            if (!String.IsNullOrEmpty(clientXMLRequest))
            {
                Uri uri = new Uri(mgmtServiceURL);
                WebRequest httpWRequest = WebRequest.Create(uri);

                httpWRequest.Method = postType;
                httpWRequest.ContentType = contentType;
                httpWRequest.Headers["SOAPAction"] = soapAction;
                // The request object is passed as AsyncState so RequestProceed can end the stream
                // call on it, and this method returns before anything is written.
                httpWRequest.BeginGetRequestStream(new AsyncCallback(RequestProceed), httpWRequest);
            }
        }


        static private void RequestProceed(IAsyncResult asynchronousResult)
        {
            // Without the request in AsyncState there is nothing to write to, so the post is
            // silently dropped.
            if (asynchronousResult != null && asynchronousResult.AsyncState != null)
            {
                WebRequest httpWRequest = (WebRequest)asynchronousResult.AsyncState;

                //doing http post
                StreamWriter postWriter = new StreamWriter(httpWRequest.EndGetRequestStream(asynchronousResult));
                postWriter.Write(clientXMLRequest);
                // Closing the writer also closes the request stream, which must happen before
                // BeginGetResponse so the body is complete.
                postWriter.Close();

                //obtaining response.  ReadCallback is the function that gets called once the response is returned.
                httpWRequest.BeginGetResponse(new AsyncCallback(ReadCallback), httpWRequest);
            }
        }

        static void ReadCallback(IAsyncResult asynchronousResult)
        {
            // do not use the response
        }

        // Function to Generate the Client Request Config.
        static private void GetClientConfig()
        {
            // Getting user information from App SysInfo.
            string platformVersion = App.SysInfo.PlatformVersion;
            string silverlightVersion = App.SysInfo.SLVersion;
            string locale = App.SysInfo.Locale;
            string osVersion = App.SysInfo.OSVersion;
            string brand = App.SysInfo.Brand;
            string distributor = App.SysInfo.Distributor;
            string IEBrowser = App.SysInfo.IEVersion;
            string firefoxBrowser = App.SysInfo.FireFoxVersion;
            // get uac from App SysInfo
            string appUAC = App.SysInfo.UAC;

            
            // Every field except the Silverlight version must be non-empty, plus at least one of
            // the two browser versions. Otherwise the field is cleared, so a body built by an
            // earlier call is not posted again.
            if (String.IsNullOrEmpty(platformVersion) || String.IsNullOrEmpty(appUAC)
                || String.IsNullOrEmpty(locale) || String.IsNullOrEmpty(osVersion)
                || String.IsNullOrEmpty(brand) || String.IsNullOrEmpty(distributor)
                || (String.IsNullOrEmpty(IEBrowser) && String.IsNullOrEmpty(firefoxBrowser)))
            {
                clientXMLRequest = string.Empty;
                return;
            }

            try
            {
                // Parsing validates the UAC: a malformed value throws FormatException, which is
                // caught below and clears the request. The uac attribute gets the normalized D
                // form, while request keeps the raw string.
                Guid guidUAC = new Guid(appUAC);

                StringBuilder comparisonBuilder = new StringBuilder();
                comparisonBuilder.Append("<?xml version='1.0' encoding='utf-8'?>\r\n");
                comparisonBuilder.Append("<soap:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>\r\n");
                comparisonBuilder.Append("  <soap:Body>\r\n");
                comparisonBuilder.Append("    <CheckForUpdates xmlns='Microsoft.Msn.Everywhere.ManagementService'>\r\n");
                comparisonBuilder.Append("      <clientConfigXml>");
                // The inner client document is written with escaped angle brackets, so it travels
                // as the text content of clientConfigXml rather than as child elements.
                comparisonBuilder.Append("&lt;?xml version='1.0' encoding='utf-8'?&gt;");
                // clienttime is local time, formatted with the invariant culture so the text does
                // not change with the user's regional settings.
                comparisonBuilder.Append("&lt;MSNe app='Updater' uac='" + guidUAC.ToString("D") + "'"
                    + " request='" + appUAC + "'"
                    + " version='" + platformVersion + "'"
                    + " clienttime='" + DateTime.Now.ToString(CultureInfo.InvariantCulture) + "'&gt;");

                // osversion loses its parentheses, so "Windows NT (6.1)" becomes "Windows NT 6.1".
                // The locale's first three characters are lowered and the rest raised, so "EN-us"
                // becomes "en-US". A locale shorter than three characters, such as "EN", is simply
                // lowered to "en".
                comparisonBuilder.Append("&lt;ClientProfile"
                    + " osversion='" + osVersion.Replace("(", String.Empty).Replace(")", String.Empty) + "'"
                    + " slversion='" + silverlightVersion + "'"
                    + " locale='" + locale.Substring(0, Math.Min(3, locale.Length)).ToLower(CultureInfo.InvariantCulture) + locale.Substring(Math.Min(3, locale.Length)).ToUpper(CultureInfo.InvariantCulture) + "'"
                    + " brand='" + brand + "'"
                    + " distributor='" + distributor + "'"
                    + "&gt;");

                //Browser Information
                comparisonBuilder.Append("&lt;Browsers&gt;");
                // build the browser info section of the request
                if (!String.IsNullOrEmpty(IEBrowser))
                {
                    // Only browsers with a known version are listed, so Browsers holds one or both
                    // entries.
                    comparisonBuilder.Append("&lt;Browser type='IE' version='" + IEBrowser + "' /&gt;");
                }
                if (!String.IsNullOrEmpty(firefoxBrowser))
                {
                    comparisonBuilder.Append("&lt;Browser type='Firefox' version='" + firefoxBrowser + "' /&gt;");
                }
                comparisonBuilder.Append("&lt;/Browsers&gt;");

                // close the client profile element
                comparisonBuilder.Append("&lt;/ClientProfile&gt;");
                comparisonBuilder.Append("&lt;Applications requesttype='update'&gt;");

                // Sample information without any packages in the client.
                comparisonBuilder.Append("&lt;Application name='MSNToolbar'&gt;");
                comparisonBuilder.Append("&lt;CurrentVersion&gt;");
                comparisonBuilder.Append("&lt;Packages&gt;");
                comparisonBuilder.Append("&lt;/Packages&gt;");
                comparisonBuilder.Append("&lt;/CurrentVersion&gt;");
                comparisonBuilder.Append("&lt;/Application&gt;");

                comparisonBuilder.Append("&lt;/Applications&gt;");
                comparisonBuilder.Append("&lt;/MSNe&gt;");

                comparisonBuilder.Append("      </clientConfigXml>\r\n");
                comparisonBuilder.Append("    </CheckForUpdates>\r\n");
                comparisonBuilder.Append("  </soap:Body>\r\n");
                comparisonBuilder.Append("</soap:Envelope>");

                // The shared field is replaced only once the whole envelope is built.
                clientXMLRequest = comparisonBuilder.ToString();
            }
            catch (FormatException)
            {
                // Clearing the field keeps PostClientInfo from sending anything after a failed
                // parse.
                clientXMLRequest = string.Empty;
            }
            catch (OverflowException)
            {
                clientXMLRequest = string.Empty;
            }
        }
    }
}
