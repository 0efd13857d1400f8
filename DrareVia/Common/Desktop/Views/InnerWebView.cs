/*
 * Hosts a web page aimed at a gateway address. The address is kept from construction and sent to
 * the page's innerWebView_Initialize function once the page reports it has loaded;
 * InnerWebView_Close closes the view.
 */
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Services;
using DrareVia.Core.Utils;
using System;
using TinyIoC;

namespace DrareVia.Common.Desktop.Views
{
    /// <summary>
    /// Class for the JavaScript to C# Interface for the Inner Web View
    /// </summary>
    public class InnerWebView : DSView
    {
        private readonly string gatewayUrl;
        public Action ViewUpdater { get; set; }

        private IAccountService accountService;
        private IUserSettingsRepository userSettingsRepository;
        private ISyncCloudService syncCloudService;

        /// <summary>
        /// Resolves its services from the container, so ApplicationHelper.StartUp must have
        /// registered them before this view is created.
        /// </summary>
        public InnerWebView(IDSWindowController wc, string gatewayUrl) : base(wc)
        {
            this.gatewayUrl = gatewayUrl;
            this.userSettingsRepository = TinyIoCContainer.Current.Resolve<IUserSettingsRepository>();
            this.accountService = TinyIoCContainer.Current.Resolve<IAccountService>();
            this.syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();
        }

        public void InnerWebView_Loaded() =>
            DSCallConfig.SetMethod("innerWebView_Initialize")
                .AddParam("url", this.gatewayUrl)
                .Run(this);

        public void InnerWebView_Close() => Close();
    }
}
