/*
 * Extension helpers. They cover a reflection-based property diff, filters that split message view
 * models by importance, and an HTML renderer for one or many messages. They also record and check
 * which messages were viewed through the user settings repository. The importance filters return
 * materialized lists, while GetRecentMessages returns a query that runs when enumerated.
 */
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DrareVia.Core.Extensions
{
    public static class GeneralExtensions
    {
        /// <summary>
        /// Walks the public properties of val1's runtime type and reads each one from both objects.
        /// val1 must therefore be non-null. Values are compared with object.Equals, so boxed
        /// numbers compare by value, while reference types without their own Equals compare by
        /// reference. With ValA 5 and ValB 5 no variance is added; with 5 and 6 one is.
        /// </summary>
        public static IEnumerable<Variance> DetailedCompare<T>(this T val1, T val2)
        {
            var variances = new List<Variance>();
            foreach (var prop in val1.GetType().GetProperties())
            {
                Variance v = new Variance { PropertyName = prop.Name, ValA = prop.GetValue(val1), ValB = prop.GetValue(val2) };

                // Skips properties that are null on both sides; Equals would report those as equal
                // anyway.
                if (v.ValA != null || v.ValB != null)
                {
                    if (!Equals(v.ValA, v.ValB))
                    {
                        variances.Add(v);
                    }
                }
            }

            return variances;
        }

        /// <summary>
        /// One differing property: its name and the values read from the first and second object.
        /// </summary>
        public class Variance
        {
            public string PropertyName { get; set; }

            public object ValA { get; set; }

            public object ValB { get; set; }
        }

        /// <summary>
        /// ToList runs the filter at once, so later changes to the source don't show in the result.
        /// </summary>
        public static IEnumerable<MessageViewModel> GetNormalImportanceMessages(this IEnumerable<MessageViewModel> messages) =>
            messages.Where(m => m.IsNormal).ToList();


        public static IEnumerable<MessageViewModel> GetHighImportanceMessages(this IEnumerable<MessageViewModel> messages) =>
            messages.Where(m => m.IsHigh).ToList();

        public static IEnumerable<MessageViewModel> GetCriticalImportanceMessages(this IEnumerable<MessageViewModel> messages) =>
            messages.Where(m => m.IsCritical).ToList();

        /// <summary>
        /// Wraps the single message in an array and renders it with the white-background style:
        /// black subject, blue date.
        /// </summary>
        public static string GetHtmlContent(this MessageViewModel messages) =>
            GetHtmlContent(new [] { messages }, false);

        /// <summary>
        /// Each message becomes a header table (subject on the left, date floated right) followed
        /// by a body div. Its negative top margin pulls the body up under the header. With
        /// isAllMessages true the header takes the message's HexColor and white text. Subject, date
        /// and body are inserted as-is, without HTML encoding, so markup in Body renders. An empty
        /// sequence yields only the html and head tags.
        /// </summary>
        public static string GetHtmlContent(this IEnumerable<MessageViewModel> messages, bool isAllMessages)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<html>");
            sb.AppendLine("<head><meta name=\"viewport\" content=\"initial-scale=1, ,maximum-scale=1, user-scalable=no, width=device-width\"></head>");
            foreach (var message in messages)
            {
                var color = isAllMessages ? message.HexColor : "#FFFFFF";
                var textColor = isAllMessages ? "#FFFFFF" : "#000000";
                var dateTextColor = isAllMessages ? "#FFFFFF" : "#006ee7";

                sb.Append($"<table style='width:100%;position:relative;font-weight:bold;font-size:18px;padding:2px 10px;background-color:{color};'>" +
                    $"<tr>" +
                    $"<td style='width:100%;'><div style='color:{textColor};'>{message.Subject}</div></td>" +
                    $"<td nowrap><span style='float:right;color:{dateTextColor}'>{message.FormattedDate}</span></td>" +
                    $"</tr>" +
                    $"</table>");
                sb.Append($"<div style='margin: -12px 10px 25px 10px;font-size:16px;'>{message.Body}</div>");               
            }
            sb.AppendLine("</html>");

            return sb.ToString();
        }

        /// <summary>
        /// Each non-critical message marks itself as viewed through the given repository.
        /// </summary>
        public static void MarkMessagesAsViewed(this IEnumerable<MessageViewModel> messages, IUserSettingsRepository userSettingsRepository)
        {
            foreach (var message in messages)
            {
                // Critical messages are skipped and stay unviewed; the others are marked.
                if (message.IsCritical)
                {
                    continue;
                }

                message.MarkAsViewed(userSettingsRepository);
            }
        }

        /// <summary>
        /// The viewed ids are read from the repository once, when this method is called. The Guid
        /// check runs only when the result is enumerated, against that same collection.
        /// </summary>
        public static IEnumerable<MessageViewModel> GetRecentMessages(this IEnumerable<MessageViewModel> messages, IUserSettingsRepository userSettingsRepository)
        {
            var viewedMessagesIds = userSettingsRepository.ViewedMessagesIds;
            return messages.Where(m => !viewedMessagesIds.Contains(m.Guid));
        }
    }
}
