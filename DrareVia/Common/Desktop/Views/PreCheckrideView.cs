/*
 * Shows the checklist text in its page, opens any link the page passes in the default browser, and
 * closes when asked.
 */
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Ralrevia;

namespace DrareVia.Common.Desktop.Views
{
    public class PreCheckrideView : DSView
    {

        public PreCheckrideView(IDSWindowController wc) : base(wc)
        {

        }

        public void PreCheckrideView_Loaded()
        {
            // Sends the fixed checklist text constant to the page's initialize function.
            DSCallConfig.SetMethod("preCheckrideView_Initialize")
                .AddParam("preCheckrideText", RalreviaHelper.TextConstants.CHECKRIDECHECKLIST)
                .Run(this);
        }

        public void PreCheckrideView_OpenInDefaultBrowser(string url)
        {
            RRWindow.Instance.OpenSystemFeature(SystemFeature.OpenDefaultBrowser, url);
        }

        public void PreCheckrideView_Close()
        {
            Close();
        }
    }
}
