/*
 * Shows a help page whose HelpTitle and HelpText the opener sets before showing it; on load both
 * are sent through helpView_Initialize, and HelpView_Close closes the view.
 */
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using DrareVia.Core.Ralrevia;

namespace DrareVia.Common.Desktop.Views
{
    internal class HelpView : DSView
    {
        public string HelpTitle { get; set; }
        public string HelpText { get; set; }

        public HelpView(IDSWindowController viewManager) :
            base(viewManager) { }

        public void HelpView_Loaded()
        {
            DSCallConfig.SetMethod("helpView_Initialize")
                        .AddParam("title", HelpTitle)
                        .AddParam("text", HelpText)
                        .Run(this);
        }

        public void HelpView_Close()
        {
            base.Close();
        }
    }
}
