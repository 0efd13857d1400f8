/*
 * Shows the demo prompt. Buy Now and Activate both close this view and open the unlock view
 * modally at 1024 by 768, passing ViewUpdater on to it. Buy Now then also opens the purchase web
 * page.
 */
using System;

using DSWebAppFramework.Common;
using DrareVia.Core;
using DrareVia.Core.Ralrevia;
using TextConstants = DrareVia.Core.Ralrevia.RalreviaHelper.TextConstants;

namespace DrareVia.Common.Desktop.Views
{
	public class DemoView : DSView
	{
		public Action ViewUpdater;

		public DemoView(IDSWindowController wc) : base(wc)
		{
		}

		public void DemoView_Loaded()
		{
			
		}

		public void DemoView_BuyNow()
		{
			DemoView_Activate();

			RRWindow.Instance.OpenSystemFeature(DSWebAppFramework.Common.SystemFeature.WebPage, TextConstants.BUY_NOW_URL);
		}

		public void DemoView_Activate()
		{
			Close();

			var activate = new UnlockView(RRWindow.ViewManager);
			activate.ViewUpdater = ViewUpdater;
			activate.ShowModal(1024, 768);
		}

		public void DemoView_Close()
		{
			Close();
		}
	}
}
