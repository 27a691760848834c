/*
 * Razor helpers that build small HTML fragments as strings and return them as HtmlString, which
 * writes them out unencoded, so each helper encodes its text itself before joining it in. Display
 * values, links, icons and table rows each come from one method. The numeric and boolean display
 * overloads turn their value into text and pass it to the string overload. The icon link reads its
 * extra attributes through the attribute-string parser.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Net;
using System.Text.RegularExpressions;
using Porter.Data.Extensions;
using static Porter.Data.Models.Constants;

namespace Porter.App.Extensions
{
    public static class HtmlHelperExtensions
    {
        /// <summary>
        /// An empty or null value renders a non-breaking space so the div always has content; value
        /// and id are both HTML-encoded. Example: ("A&amp;B", "x") gives &lt;div
        /// id="x"&gt;A&amp;amp;B&lt;/div&gt;.
        /// </summary>
        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, string value, string elementId = null)
        {
            return new HtmlString("<div" + (!string.IsNullOrEmpty(elementId) ? $" id=\"{WebUtility.HtmlEncode(elementId)}\"" : "") + ">" + (string.IsNullOrEmpty(value) ? "&nbsp;" : WebUtility.HtmlEncode(value)) + "</div>");
        }

        /// <summary>
        /// Null becomes the empty string, which the string overload turns into a non-breaking
        /// space; the other overloads here also route through that overload.
        /// </summary>
        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, int? value, string elementId = null)
        {
            return GetDisplayValue(html, value.HasValue ? value.ToString() : string.Empty, elementId);
        }

        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, int value, string elementId = null)
        {
            return GetDisplayValue(html, value.ToString(), elementId);
        }

        /// <summary>
        /// decimal.ToString follows the current thread culture, so the decimal separator depends on
        /// it.
        /// </summary>
        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, decimal? value, string elementId = null)
        {
            return GetDisplayValue(html, value.HasValue ? value.ToString() : string.Empty, elementId);
        }

        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, decimal value, string elementId = null)
        {
            return GetDisplayValue(html, value.ToString(), elementId);
        }

        /// <summary>
        /// Null gives the blank cell; true and false map to trueValue and falseValue, which default
        /// to Yes and No.
        /// </summary>
        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, bool? value, string elementId = null, string trueValue = "Yes", string falseValue = "No")
        {
            return GetDisplayValue(html, value.HasValue ? (value.Value ? trueValue : falseValue) : string.Empty, elementId);
        }

        public static IHtmlContent GetDisplayValue(this IHtmlHelper html, bool value, string elementId = null, string trueValue = "Yes", string falseValue = "No")
        {
            return GetDisplayValue(html, value ? trueValue : falseValue, elementId);
        }

        /// <summary>
        /// Reads attribute pairs written as 'name':'value' and separated by optional commas and
        /// spaces. For example, "'data-id':'5', 'target':'_blank'" gives data-id=5 and
        /// target=_blank. Returns null for empty input or when no pair is found.
        /// </summary>
        public static Dictionary<string, string>? ParseHtmlAttributeString(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Group 2 is the name and needs at least one character; group 3 is the value and may
            // be empty. Matching is not anchored, so text outside the quoted pairs is skipped.
            var regex = new Regex(@"('([^']+)'\s?:\s?'([^']*)')\s?,?\s?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            if (!regex.IsMatch(input))
            {
                return null;
            }
            
            var dict = new Dictionary<string, string>();
            var matches = regex.Matches(input);
            foreach (Match m in matches)
            {
                // Dictionary.Add throws if the same name appears twice in the input.
                dict.Add(m.Groups[2].Value, m.Groups[3].Value);
            }

            return dict;
        }

        /// <summary>
        /// Builds the anchor in a fixed order: href, then the optional title, then the parsed extra
        /// attributes, then the Font Awesome icon element.
        /// </summary>
        public static IHtmlContent GetActionIconLink(this IHtmlHelper html, ActionIcon iconType, string linkTarget, string? linkTitle = null, string linkAttributes = null)
        {
            string link = "<a href=\"" + WebUtility.HtmlEncode(linkTarget) + "\"";
            if (!string.IsNullOrEmpty(linkTitle))
            {
                link += " title=\"" + WebUtility.HtmlEncode(linkTitle) + "\"";
            }

            var attributeDict = ParseHtmlAttributeString(linkAttributes);
            if (attributeDict != null)
            {
                foreach (KeyValuePair<string, string> pair in attributeDict)
                {
                    link += $" {pair.Key}=\"{WebUtility.HtmlEncode(pair.Value)}\"";
                }
            }

            link += "><i class=\"fa ";
            // An ActionIcon value with no case here leaves only the base fa class on the icon.
            switch (iconType)
            {
                case ActionIcon.Create:
                    link += "fa-plus-circle";
                    break;
                case ActionIcon.Edit:
                    link += "fa-edit";
                    break;
                case ActionIcon.View:
                    link += "fa-eye";
                    break;
                case ActionIcon.Delete:
                    link += "fa-minus-circle red";
                    break;
            }

            link += $"\"></i></a>";

            return new HtmlString(link);
        }

        /// <summary>
        /// Any order other than Ascending draws the down chevron. A given orderNumber, such as 2,
        /// is appended as &lt;sup&gt;2&lt;/sup&gt;.
        /// </summary>
        public static IHtmlContent GetSortIcon(this IHtmlHelper html, SortOrder sortOrder = SortOrder.Ascending, int? orderNumber = null)
        {
            return new HtmlString("<i class=\"fa fa-chevron-" + (sortOrder == SortOrder.Ascending ? "up" : "down") + "\"></i>" + (orderNumber.HasValue ? $"<sup>{orderNumber.Value}</sup>" : ""));
        }

        /// <summary>
        /// id, class and style are written only when non-empty, and an empty iconClass falls back
        /// to the question-circle icon. The href is "#", so the anchor serves only to carry the
        /// tooltip data attributes.
        /// </summary>
        public static IHtmlContent GetTooltipIcon(this IHtmlHelper html, string text, string placement = "top", string id = "", string linkClass = "", string iconClass = "", string linkStyle = "")
        {
            return new HtmlString("<a href=\"#\" " +
                "data-toggle=\"tooltip\" " +
                $"data-placement=\"{WebUtility.HtmlEncode(placement)}\" " +
                $"title=\"{WebUtility.HtmlEncode(text)}\"" +
                (!string.IsNullOrEmpty(id) ? $" id=\"{WebUtility.HtmlEncode(id)}\"" : "") +
                (!string.IsNullOrEmpty(linkClass) ? $" class=\"{WebUtility.HtmlEncode(linkClass)}\"" : "") +
                (!string.IsNullOrEmpty(linkStyle) ? $" style=\"{WebUtility.HtmlEncode(linkStyle)}\"" : "") +
                ">" +
                $"<i class=\"fa {WebUtility.HtmlEncode(!string.IsNullOrEmpty(iconClass) ? iconClass : "fa-question-circle-o")}\"></i>" +
                "</a>");

        }

        /// <summary>
        /// Joins the parts that are present with &amp; and adds no leading ?. String parts are
        /// escaped with Uri.EscapeDataString. Example: ("Cases", 7, null) gives
        /// referredBy=Cases&amp;referralId=7, and all nulls give an empty string.
        /// </summary>
        public static IHtmlContent GetReferrerQueryString(this IHtmlHelper html, string referredBy = null, int? referralId = null, string referralUrl = null)
        {
            string str = "";
            if (!string.IsNullOrEmpty(referredBy))
            {
                str += $"referredBy={Uri.EscapeDataString(referredBy)}";
            }

            if (referralId.HasValue)
            {
                str += (!string.IsNullOrEmpty(str) ? "&" : "") + $"referralId={referralId.Value.ToString()}";
            }

            if (!string.IsNullOrEmpty(referralUrl))
            {
                str += (!string.IsNullOrEmpty(str) ? "&" : "") + $"referralUrl={Uri.EscapeDataString(referralUrl)}";
            }

            return new HtmlString(str);
        }

        /// <summary>
        /// Without colSpan the colspan attribute is left out, and a null message uses the default
        /// text.
        /// </summary>
        public static IHtmlContent GetNoRecordsRow(this IHtmlHelper html, int? colSpan = null, string? message = null)
        {

            string row = "<tr><td class=\"text-center\"";
            if (colSpan.HasValue)
                row += string.Format(" colspan=\"{0}\"", colSpan.Value);
            row += ">" + (message ?? "No records found matching this criteria.") + "</td></tr>";

            return new HtmlString(row);
        }

        /// <summary>
        /// Unknown or null codes fall to the default branch and render empty content.
        /// </summary>
        public static IHtmlContent GetCandidateSourceDisplayString(this IHtmlHelper html, string value)
        {
            switch (value)
            {
                case "I": return new HtmlString("Interfolio");
                case "M": return new HtmlString("Manual");
                default: return new HtmlString("");
            }
        }

        /// <summary>
        /// This helper and the veteran-status helper below map the same Y, N and P codes; any other
        /// code gives empty content.
        /// </summary>
        public static IHtmlContent GetCandidateDisabilityDisplayString(this IHtmlHelper html, string value)
        {
            switch (value)
            {
                case "Y": return new HtmlString("Yes");
                case "N": return new HtmlString("No");
                case "P": return new HtmlString("Prefer not to say");
                default: return new HtmlString("");
            }
        }

        public static IHtmlContent GetCandidateVeteranStatusDisplayString(this IHtmlHelper html, string value)
        {
            switch (value)
            {
                case "Y": return new HtmlString("Yes");
                case "N": return new HtmlString("No");
                case "P": return new HtmlString("Prefer not to say");
                default: return new HtmlString("");
            }
        }

        /// <summary>
        /// With no application id the result is a non-breaking space. An application id without a
        /// position id is shown as plain text. With both ids, the application id becomes a link
        /// that opens in a new tab.
        /// </summary>
        public static IHtmlContent GetInterfolioApplicationLink(this IHtmlHelper html, int? interfolioPositionId, int? interfolioApplicationId)
        {
            string str = "&nbsp;";
            if (interfolioApplicationId.HasValue)
            {
                if (interfolioPositionId.HasValue)
                {
                    str = $"<a href=\"https://facultysearch.interfolio.com/YOUR_INSTITUTION_ID/positions/{interfolioPositionId}/applications/{interfolioApplicationId}\" target=\"_blank\">" +
                          $"{interfolioApplicationId}</a>";
                }
                else
                {
                    str = $"{interfolioApplicationId}";
                }
            }

            return new HtmlString(str);
        }
        /// <summary>
        /// Wraps the string returned by the int? extension from Porter.Data.Extensions without
        /// further encoding; the case link below does the same.
        /// </summary>
        public static IHtmlContent GetInterfolioPositionLink(this IHtmlHelper html, int? interfolioPositionId)
        {
            return new HtmlString(interfolioPositionId.GetInterfolioPositionLink());
        }
        public static IHtmlContent GetInterfolioCaseLink(this IHtmlHelper html, int? interfolioCaseId)
        {
            return new HtmlString(interfolioCaseId.GetInterfolioCaseLink());
        }

        /// <summary>
        /// With no search id the result is a non-breaking space; otherwise the encoded display text
        /// links to that search's page under /Searches.
        /// </summary>
        public static IHtmlContent GetSearchDisplayLink(this IHtmlHelper html, int? searchId, string searchDisplay)
        {
            return new HtmlString(searchId.HasValue ? $"<a href=\"/Searches/{searchId}\">{WebUtility.HtmlEncode(searchDisplay)}</a>" : "&nbsp;");
        }

    }
}
