/*
 * Builds JSON objects for the desktop UI that map each requested name to a value looked up through
 * RalreviaHelper. Image names map to their URLs rewritten to the dswebapp scheme, and text
 * constant names map to their text. Each public method builds one object with one property per
 * argument, in argument order.
 */
using CommonLibrary;
using CommonLibrary.Extensions;
using CommonLibrary.FileSystem;
using DSWebAppFramework.Common;
using DrareVia.Core.Ralrevia;
using System;

namespace DrareVia.Common.Desktop.Components
{
    public class RalreviaComponent : DSFunctionalComponent
    {
        public RalreviaComponent(IDSWindowController wc) : base(wc) { }

        public string GetRalreviaImageUrlsCollection(params object[] imageNames)
        {
            var jb = new JsonBuilder();
            jb.WriteObject(j =>
            {
                for (var i = 0; i < imageNames.Length; i++)
                {
                    // Convert.ToString turns a null argument into an empty string, which then
                    // becomes the property name.
                    var name = Convert.ToString(imageNames[i]);
                    var url = BuildUrl(RalreviaHelper.Images.ForName(name));

                    j.WriteProperty(name, url, true);
                }
            });


            return jb.ToString();
        }

        public string GetTextConstantsCollection(params object[] textConstantsNames)
        {
            var jb = new JsonBuilder();
            jb.WriteObject(j =>
            {
                for (var i = 0; i < textConstantsNames.Length; i++)
                {
                    var name = Convert.ToString(textConstantsNames[i]);
                    var textConstant = RalreviaHelper.TextConstants.ForName(name);

                    j.WriteProperty(name, textConstant, true);
                }
            });


            return jb.ToString();
        }

        private string BuildUrl(string url)
        {
            var result = String.Empty;
            // An empty lookup result stays empty instead of being turned into a dswebapp scheme
            // URL, so an image with no URL comes through as an empty string.
            if (url != String.Empty)
            {
                result = url.ToSchemeUrl("dswebapp");
            }
            return result;
        }
    }
}
