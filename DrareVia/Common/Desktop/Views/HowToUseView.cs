/*
 * Shows the how-to-use HTML text from TextConstants when loaded, opens links the view reports in
 * the system browser, and closes on request.
 */
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using DrareVia.Core.Ralrevia;
using static DrareVia.Core.Ralrevia.RalreviaHelper;

namespace DrareVia.Common.Desktop.Views
{
    public class HowToUseView : DSView
    {
        public HowToUseView(IDSWindowController wc) : base(wc)
        {
        }

        public void HowToUseView_Loaded()
        {
            DSCallConfig.SetMethod("howToUseView_Initialize")
                        .AddParam("howToUseText", TextConstants.HOWTOUSEHTML)
                        .Run(this);
        }

        /// <summary>
        /// The url comes from the view and is passed on unchanged to the system's open-in-browser
        /// feature.
        /// </summary>
        public void HowToUseView_OpenInDefaultBrowser(string url)
        {
            RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenUrlInBrowser, url);
        }

        public void HowToUseView_Close()
        {
            base.Close();
        }
    }
}
