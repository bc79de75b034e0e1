/*
 * Hosts a Silverlight drop-down control. On startup it downloads a resource package, and it
 * creates the Page as root visual only once that download finishes. Static fields hold state
 * shared with the rest of the program: the current query, layout sizes, display modes, font
 * settings and sample XML for configuration and items. Static helpers forward user actions (height
 * change, selection, click, delete, link click) to the host through the Page's DropWindowCallback,
 * so they can run only after RootVisual holds a Page. Outside a debugger, unhandled errors are
 * rethrown into the host page as script errors.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.IO;
using System.Diagnostics;
using System.Resources;

namespace ELMENIA
{
    public partial class App : Application
    {
        public static ResourceManager ResourceMan;

        /// <summary>
        /// Current query text; SelectItem sends it as the title when no item is selected.
        /// </summary>
        public static string Query = "";

        public static double DropDownWidth = 0;

        /// <summary>
        /// Last height passed to SetHeight.
        /// </summary>
        public static double TotalHeight;
        public static double TextBlockWidth;

        public static bool IsSearchBoxMode;
        public static bool IsReverseMode;
        public static bool IsNoTransparencyMode;

        /// <summary>
        /// Length in characters of every highlighted run that TextBlockEx paints from an item's
        /// highlight start positions.
        /// </summary>
        public static int HighlightLength;

        /// <summary>
        /// Downloaded resource package, or null when the download failed; it is set before the Page
        /// is created.
        /// </summary>
        public static Stream resStream;

        /// <summary>
        /// Default configuration XML listing section types, in order, with their options.
        /// </summary>
        public static string XmlConfig = @"<?xml version='1.0' encoding='utf-8' ?><SCDropConfig><Sections narrowModeSize='100' direction='down'><Section type='BestMatch'/><Section type='BrowseHistory' minListSize='1'/><Section type='SearchHistory'/><Section type='SearchSuggestion'/><Section type='ImageSuggestion'/><Section type='Answer'/></Sections></SCDropConfig>";

        /// <summary>
        /// Sample item data in XML; each Item has a type attribute naming one of the section types
        /// listed in XmlConfig.
        /// </summary>
        public static string XmlData = @"<?xml version='1.0' encoding='utf-8' ?><SCDropData><Items><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='britney spears' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>britney spears</Title></Item><Item type='SearchSuggestion'><Title hl='0'>break</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/Computer_File_128.png' alt='bratz' width='16' height='16'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>bratz</Title></Item><Item type='SearchSuggestion'><Title hl='0'>british airways</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='brett favre' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>brett favre</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='brad pitt' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>brad pitt</Title></Item><Item type='SearchSuggestion'><Title hl='0'>brookstone</Title></Item><Item type='SearchSuggestion'><Title hl='0'>britney's blackout</Title></Item><Item type='SearchSuggestion'><Title hl='0'>bravo</Title></Item><Item type='ImageSuggestion'><Image xmlns='http://schemas.microsoft.com/Search/2008/suggestions' source='images/mstsp_gp35cn.jpg' alt='brown recluse spider' width='255' height='150'></Image></Item><Item type='SearchSuggestion'><Title hl='0'>brown recluse spider</Title></Item><Item type='BestMatch' fav='1'><Title hl='0,8'>CNN.com-cnn Breaking news</Title><Desc></Desc><Url hl='11'>http://www.cnn.com</Url><Icon></Icon><Image></Image></Item><Item type='BrowseHistory'><Title>Product reviews and price</Title><Desc></Desc><Url hl='11'>http://www.cnet.com</Url><Icon></Icon><Image></Image></Item><Item type='BrowseHistory'><Title hl='43'>Politics - News, Opinion and Analysis from CNN</Title><Desc></Desc><Url hl='11'>http://www.cnn.com/POLITICS/latestnewsaboutrecentpoliticfromarountheworld</Url><Icon></Icon><Image></Image></Item><Item type='BrowseHistory'><Title>Stock Market News</Title><Desc></Desc><Url hl='11'>http://www.cnbc.com</Url><Icon></Icon><Image></Image></Item><Item type='SearchHistory'><Title hl='0'>cn railroads lines between Canada and USA</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='SearchHistory'><Title hl='0'>cnd to euro</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='SearchSuggestion'><Title hl='0'>CNN News</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='SearchSuggestion'><Title hl='0'>cnd dollar</Title><Desc></Desc><Url></Url><Icon></Icon><Image></Image></Item><Item type='Answer'><Title>CN</Title><Desc>Canadian National Railway (reporting mark CN) is a Canadian Class I railway operated by the Canadian National Railway Company headquartered in Montreal, Quebec.</Desc><Url></Url><Icon></Icon><Image source='images/mstsp_gp35cn.jpg'></Image></Item></Items></SCDropData>";

        public static string MainFontFamily = "Verdana, Arial Unicode MS, Tahoma";
        public static double DPIFactor = 1;
        /// <summary>
        /// Font sizes are multiplied by DPIFactor once, when the static fields initialize;
        /// DPIFactor is 1 at that point, so MainFontSize is 12, and a later change to DPIFactor
        /// leaves all four sizes unchanged.
        /// </summary>
        public static double MainFontSize = 12 * DPIFactor;
        public static double TitleFontSize = 11 * DPIFactor;
        public static double AttributionFontSize = 10 * DPIFactor;
        public static double ToolTipFontSize = 12 * DPIFactor;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        /// <summary>
        /// The Page is created only after the resource package arrives, and resStream is set first
        /// so the Page can read it. If the download failed, the Page is created without the package
        /// (no localized strings) and the failure is reported to the page.
        /// </summary>
        void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            resStream = e.Error == null ? e.Result : null;
            this.RootVisual = new Page();
            // Rethrowing after RootVisual is set sends the error to
            // Application_UnhandledException, which passes it on to the browser.
            if (e.Error != null)
                throw e.Error;
        }

        /// <summary>
        /// Records the new height and passes it to the host as a one-element argument array under
        /// the name SetHeight.
        /// </summary>
        public static void SetHeight(int height)
        {
            TotalHeight = height;
            object[] args = { height };
            Page p = (Page)Application.Current.RootVisual;
            p.DropWindowCallback.Invoke("SetHeight", args);
        }

        /// <summary>
        /// Sends the host four values: item type, URL, title, and the item's index as reported by
        /// the Page. A null item means no selection, so type and URL are empty, Query is sent as
        /// the title and the index is -1.
        /// </summary>
        public static void SelectItem(Item item)
        {
            Page p = (Page)Application.Current.RootVisual;
            object[] args;
            if (item == null)
            {
                args = new object[] { string.Empty, string.Empty, Query, -1 };
            }
            else {
                // A null URL or title is sent as an empty string.
                args = new object[] { item.ItemType, item.Url != null ? item.Url : string.Empty, item.Title != null ? item.Title : string.Empty, p.GetItemIndex(item) };
            }
            p.DropWindowCallback.Invoke("ItemSelected", args);
        }

        /// <summary>
        /// Sends the same arguments as SelectItem does for a non-null item, but under the name
        /// ItemClick; item must not be null, since its fields are read without a check.
        /// </summary>
        public static void ClickItem(Item item)
        {
            Page p = (Page)Application.Current.RootVisual;
            object[] args = { item.ItemType, item.Url != null ? item.Url : string.Empty, item.Title != null ? item.Title : string.Empty, p.GetItemIndex(item) };
            p.DropWindowCallback.Invoke("ItemClick", args);
        }

        /// <summary>
        /// Forwards a delete request for the given section, with a null URL or title replaced by an
        /// empty string.
        /// </summary>
        public static void DeleteItem(string sectionId, string url, string title)
        {
            object[] args = { sectionId, url != null ? url : string.Empty, title != null ? title : string.Empty };
            Page p = (Page)Application.Current.RootVisual;
            p.DropWindowCallback.Invoke("DeleteItem", args);
        }

        public static void LinkClick(string linkId)
        {
            object[] args = { linkId };
            Page p = (Page)Application.Current.RootVisual;
            p.DropWindowCallback.Invoke("LinkClick", args);
        }

        /// <summary>
        /// Starts the asynchronous download of the localized resource package. No Page exists until
        /// wc_OpenReadCompleted runs, so the static helpers must not be called before then.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_OpenReadCompleted);
            string resourcePath = "http://resources.example/ELMENIALoc.xap";
            Uri sourceUri = new Uri(resourcePath);
            wc.OpenReadAsync(sourceUri);
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Under a debugger the exception stays unhandled so the debugger sees it. Otherwise it is
        /// marked handled and reported on a later dispatcher pass.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF becomes a literal backslash-n, so
                // the message fits inside the double-quoted script string passed to Eval.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                // The script throws an Error carrying the message in the host page. Any exception
                // raised while building or running it is swallowed, so reporting cannot raise a
                // second unhandled error.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
