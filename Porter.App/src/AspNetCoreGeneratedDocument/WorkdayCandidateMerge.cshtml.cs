/*
 * Renders the merge report from the view model's Matches list, one row per pairing of a candidate
 * with a Workday person. ExecuteAsync writes a message partial, then a post form whose table holds
 * the pairs not marked ignored with Select and Ignore buttons, then a collapsed table of ignored
 * pairs with Un-Ignore buttons, and it registers Head and scripts sections. In the browser, Select
 * adds a "[CanId:WdId]" token to the hidden CandidatesToMerge field, which the form posts when the
 * merge button is clicked. Ignore and Un-Ignore post to /api/WorkdayCandidateMergeIgnore and move
 * the row between the tables only when that call returns a truthy result. Tag helper elements are
 * built through one shared execution context whose Begin and End calls must pair up.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Porter.App;
    using Porter.App.Authorization;
    using Porter.App.Extensions;
    using Porter.App.ViewModels.Reports.Workday;
    using Porter.Business.Managers;
    using Porter.Business.Managers.Constants;
    using Porter.Data.Models.Constants;

    /// <summary>
    /// Razor page for the Workday candidate merge report, typed to WorkdayCandidateMergeViewModel.
    /// It writes a message partial, then a post form holding the list of pairs that are not
    /// ignored, then a collapsible list of ignored pairs. Last comes the script that tracks
    /// selections and saves ignore changes.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Reports/Workday/WorkdayCandidateMerge.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Reports_Workday_WorkdayCandidateMerge : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Porter.App.ViewModels.Reports.Workday.WorkdayCandidateMergeViewModel>
    {
        /// <summary>
        /// These literal attribute objects are static, so every render of the page reuses the same
        /// three instances. Each one is both copied into its tag helper property and registered
        /// with the element's context as a bound attribute.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", (object)"_MessagePartial", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", (object)"hidden", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("method", (object)"post", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the element being processed. Each Begin replaces it and each End
        /// restores the enclosing element's context, so it is only meaningful between a matching
        /// pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner serves every tag helper element this page instance writes.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// The scope manager is created on first use and bound to this page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope, so an element's child content
        /// is captured into a buffer rather than written straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Each field holds the helper instance for the element being processed. CreateTagHelper
        /// replaces it each time that element is met, and the form and end-of-form helpers share
        /// one context.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ValidationSummaryTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ValidationSummaryTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.InputTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper;
        /// <summary>
        /// Properties with this attribute are filled by the view activator before ExecuteAsync
        /// runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Authorization.IAuthorizationService AuthorizationService { get; private set; }
        /// <summary>
        /// Turns the asp-for lambda into the model expression from which the hidden input gets its
        /// name, id and value.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to the view model. GetSortIcon, GetTooltipIcon and GetInterfolioPositionLink are
        /// all called on this helper.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Porter.App.ViewModels.Reports.Workday.WorkdayCandidateMergeViewModel> Html { get; private set; }
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom. The Head and scripts sections are handed to the layout
        /// and are not written in place.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line 1 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
  
    // ViewData is shared with the layout, which can read this key. Nothing else in this page uses
    // it.
    ViewData["Title"] = "Workday Candidate Merge";
    // Holds the CanId of the previously written row. Zero means no row has been written yet, so
    // the first row gets no divider. It is not reset between the two tables, so the first ignored
    // row is compared with the last main-table row.
    int currentCanId = 0;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            // The fixed line-height applies to every table cell on the page, in both tables.
            DefineSection("Head", async() => {
                WriteLiteral("\r\n    <style type=\"text/css\">\r\n        td {\r\n            line-height: 45px;\r\n        }\r\n    </style>\r\n");
            }
            );
            WriteLiteral("\r\n");
            // The message partial receives the whole view model.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "f6651478c72b3893e286602b18065ceacca3ba3645cfc4fbfda3b576e72aa0508688", async() => {
            }
            );
            // The helper is created and added to the current context before its properties are
            // set, and RunAsync only runs once they are all in place.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // Name comes from the static attribute, so the partial that is looked up is
            // _MessagePartial.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
#nullable restore
#line 11 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = Model;

#line default
#line hidden
#nullable disable
            // The model is also registered as the bound "model" attribute alongside the property
            // that was just set.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no tag helper replaced the content, the element's own child content is rendered.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Write sends the finished element, including whatever the partial produced, to the
            // page output. End then pops this element's context.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n<p>\r\n    Select the proper Candidate to Workday Person matches from the list below using the Select buttons.<br />\r\n    Then, when all known, good matches are selected don\'t forget to click the Merge Selected Candidates button at the bottom of the list.\r\n</p>\r\n\r\n");
            // No action is set, so the form posts back to the current URL.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f6651478c72b3893e286602b18065ceacca3ba3645cfc4fbfda3b576e72aa05010540", async() => {
                // The form body runs later than this call, when child content is requested during
                // the run or the SetOutputContentAsync step, and not at Begin.
                WriteLiteral("\r\n\r\n    ");
                // The validation summary's context is pushed inside the form's context.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("div", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f6651478c72b3893e286602b18065ceacca3ba3645cfc4fbfda3b576e72aa05010831", async() => {
                }
                );
                __Microsoft_AspNetCore_Mvc_TagHelpers_ValidationSummaryTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ValidationSummaryTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ValidationSummaryTagHelper);
#nullable restore
#line 22 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
// All shows both model-level and property-level errors.
__Microsoft_AspNetCore_Mvc_TagHelpers_ValidationSummaryTagHelper.ValidationSummary = Microsoft.AspNetCore.Mvc.Rendering.ValidationSummary.All;

#line default
#line hidden
#nullable disable
                __tagHelperExecutionContext.AddTagHelperAttribute("asp-validation-summary", __Microsoft_AspNetCore_Mvc_TagHelpers_ValidationSummaryTagHelper.ValidationSummary, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // End hands the form's context back, so the rest of the form body keeps using it.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                // The id main-table is the selector moveRowToMain appends restored rows to.
                WriteLiteral("\r\n\r\n    <table id=\"main-table\" class=\"table table-striped table-hover table-sm\">\r\n        <thead>\r\n            <tr>\r\n                <th class=\"sticky-top\">Candidate&nbsp;Name&nbsp;");
#nullable restore
#line 29 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                           // This header passes 1 and the Workday name header
                                                           // passes 2. The ignored table repeats both calls
                                                           // with the same arguments.
                                                           Write(Html.GetSortIcon(SortOrder.Ascending, 1));

#line default
#line hidden
#nullable disable
                WriteLiteral("</th>\r\n                <th class=\"sticky-top\">Candidate Fensania Search Id</th>\r\n                <th class=\"sticky-top\">Candidate IF Position Id&nbsp;");
#nullable restore
#line 31 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                Write(Html.GetTooltipIcon("This is the IF Position ID entered into the Candidate screen on Porter."));

#line default
#line hidden
#nullable disable
                // The unlabeled header sits over the button column.
                WriteLiteral("</th>\r\n                <th class=\"sticky-top\">&nbsp;</th>\r\n                <th class=\"sticky-top\">Workday&nbsp;Name&nbsp;");
#nullable restore
#line 33 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                        Write(Html.GetSortIcon(SortOrder.Ascending, 2));

#line default
#line hidden
#nullable disable
                WriteLiteral("</th>\r\n                <th class=\"sticky-top\">Workday IF Position Id&nbsp;");
#nullable restore
#line 34 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                               Write(Html.GetTooltipIcon("This is the IF Position ID stored in Workday for the Person."));

#line default
#line hidden
#nullable disable
                WriteLiteral("</th>\r\n            </tr>\r\n        </thead>\r\n        <tbody>\r\n");
#nullable restore
#line 38 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
             // Only pairs that are not ignored are listed here. Ordering by candidate name and
             // then Workday name places a candidate's pairs together.
             foreach (var d in Model.Matches.Where(x => !x.IsIgnored).OrderBy(m => m.CanName).ThenBy(m => m.WdName))
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <tr");
                BeginWriteAttribute("style", " style=\"", 1623, "\"", 1720, 1);
#nullable restore
#line 39 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
// A divider is drawn wherever CanId changes from the previous row. Rows with CanIds 5, 5, 8 get a
// border only above the third. The grouping relies on a candidate's rows being next to each other,
// which the name ordering gives only while different candidates have different names.
WriteAttributeValue("", 1631, currentCanId != 0 && currentCanId != d.CanId ? "border-top:solid 2px #999;" : "", 1631, 89, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n                    <td><span");
                BeginWriteAttribute("title", " title=\"", 1753, "\"", 1773, 1);
#nullable restore
#line 40 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
// Hovering the candidate name shows its CanId.
WriteAttributeValue("", 1761, d.CanId, 1761, 12, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 40 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                 // Write HTML-encodes the name, so characters such as < or & show
                                 // as text.
                                 Write(d.CanName);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span></td>\r\n                    <td>");
#nullable restore
#line 41 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                   // The link's href is /Searches/ followed by CanSearchId, but its text is
                   // CanFASSearchId. When CanFASSearchId has no value the cell stays empty,
                   // whatever CanSearchId holds.
                   if (d.CanFASSearchId.HasValue)
                    {

#line default
#line hidden
#nullable disable
                WriteLiteral(" <a");
                BeginWriteAttribute("href", " href=\"", 1867, "\"", 1902, 2);
                // The href is built from the literal /Searches/ part followed by the encoded
                // CanSearchId part.
                WriteAttributeValue("", 1874, "/Searches/", 1874, 10, true);
#nullable restore
#line 42 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
WriteAttributeValue("", 1884, d.CanSearchId, 1884, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 42 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                             Write(d.CanFASSearchId);

#line default
#line hidden
#nullable disable
                WriteLiteral("</a> ");
#nullable restore
#line 42 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                               }

#line default
#line hidden
#nullable disable
                WriteLiteral("</td>\r\n                    <td>");
#nullable restore
#line 43 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                   Write(Html.GetInterfolioPositionLink(d.CanIFPositionId));

#line default
#line hidden
#nullable disable
                // Column order matters to the script. This button cell is the fourth td, index 3,
                // and it is the cell that moveRowToIgnored and moveRowToMain replace when a row
                // changes tables.
                WriteLiteral("</td>\r\n                    <td class=\"text-center\" style=\"max-width:300px\">\r\n                        <button class=\"btn btn-secondary merge-button\" data-can-id=\"");
#nullable restore
#line 45 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                              // The script reads data-can-id and data-wd-id to
                                                                              // build the selection token and to find the other
                                                                              // Select buttons for the same candidate.
                                                                              Write(d.CanId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\" data-wd-id=\"");
#nullable restore
#line 45 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                                        // The ids go into quoted data attributes. jQuery's
                                                                                        // .data() reads numeric-looking values back as
                                                                                        // numbers before the script puts them into selectors
                                                                                        // and tokens.
                                                                                        Write(d.WdId);

#line default
#line hidden
#nullable disable
                // Both buttons sit inside the form with no type attribute, so they default to
                // submit. Their click handlers call preventDefault to keep a click from posting
                // the form.
                WriteLiteral("\">Select</button>\r\n                        <button class=\"btn btn-secondary ignore-button\" data-can-id=\"");
#nullable restore
#line 46 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                             Write(d.CanId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\" data-wd-id=\"");
#nullable restore
#line 46 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                                       Write(d.WdId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\">Ignore</button>\r\n                    </td>\r\n                    <td><span");
                BeginWriteAttribute("title", " title=\"", 2430, "\"", 2449, 1);
#nullable restore
#line 48 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
// Hovering the Workday name shows its WdId.
WriteAttributeValue("", 2438, d.WdId, 2438, 11, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 48 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                Write(d.WdName);

#line default
#line hidden
#nullable disable
                WriteLiteral("</span></td>\r\n                    <td>");
#nullable restore
#line 49 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                   Write(Html.GetInterfolioPositionLink(d.WdIFPositionId));

#line default
#line hidden
#nullable disable
                WriteLiteral("</td>\r\n                </tr>\r\n");
#nullable restore
#line 51 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                // Recorded only after the row is written, so the next row is compared against this
                // one.
                currentCanId = d.CanId;
            }

#line default
#line hidden
#nullable disable
                // The hidden input and the merge button are written inside the form, after the
                // table, so they are posted along with it.
                WriteLiteral("        </tbody>\r\n    </table>\r\n\r\n\r\n    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("input", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "f6651478c72b3893e286602b18065ceacca3ba3645cfc4fbfda3b576e72aa05019860", async() => {
                }
                );
                // For must be set before RunAsync, because the helper reads the field's name, id
                // and value from that expression.
                __Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.InputTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper);
#nullable restore
#line 56 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
// This is the hidden field that carries the selected pairs. asp-for gives it the id
// CandidatesToMerge, and the script finds it by that id, so renaming the property breaks
// selection. On submit it is posted as a single token string.
__Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper.For = ModelExpressionProvider.CreateModelExpression(ViewData, __model => __model.CandidatesToMerge);

#line default
#line hidden
#nullable disable
                // The input helper takes the value from ModelState first and then from the model,
                // so a page rendered again after a post can start with tokens already in the
                // field.
                __tagHelperExecutionContext.AddTagHelperAttribute("asp-for", __Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper.For, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                // The type comes from the static attribute as hidden, so the helper does not pick
                // an input type from the property's type.
                __Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper.InputTypeName = (string)__tagHelperAttribute_1.Value;
                __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // End returns to the form's context before the button literal is written.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                // The button starts disabled. The script enables it only while the hidden field is
                // non-empty. Clearing the field on load does not re-enable it.
                WriteLiteral("\r\n    <div class=\"text-center\"><button class=\"btn btn-primary merge-candidates-button\" id=\"merge-candidates-button\" disabled=\"disabled\">Merge Selected Candidates</button></div>\r\n");
            }
            );
            // The form helpers are created after Begin and before RunAsync, so they are attached
            // to the form's context even though the body delegate was passed to Begin first.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            // RenderAtEndOfFormTagHelper writes content that other helpers queued for the end of
            // the form just before the closing tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // With method post, FormTagHelper adds an antiforgery token by default, which the
            // posted form carries.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // This End closes the outermost scope, so the ignored table below is written outside
            // the form.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The ignored list starts collapsed. The header button toggles it through Bootstrap's
            // collapse, which targets #collapseOne.
            WriteLiteral("\r\n\r\n<div class=\"card mt-3\">\r\n    <div class=\"card-header\" id=\"headingOne\">\r\n        <h5 class=\"mb-0\">\r\n        <button class=\"btn btn-link\" style=\"border:none;\" data-toggle=\"collapse\" data-target=\"#collapseOne\" aria-expanded=\"true\" aria-controls=\"collapseOne\">\r\n            Ignored Matches (click to show)\r\n        </button>\r\n        </h5>\r\n    </div>\r\n\r\n    <div id=\"collapseOne\" class=\"collapse hide\" aria-labelledby=\"headingOne\">\r\n        <div class=\"card-body\" style=\"padding:0;\">\r\n            <table id=\"ignored-matches\" class=\"table table-striped table-hover table-sm\" style=\"margin-bottom:0;\">\r\n                <thead>\r\n                    <tr>\r\n                        <th class=\"sticky-top\">Candidate&nbsp;Name&nbsp;");
#nullable restore
#line 79 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                   Write(Html.GetSortIcon(SortOrder.Ascending, 1));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"sticky-top\">Candidate Fensania Search Id</th>\r\n                        <th class=\"sticky-top\">Candidate IF Position Id&nbsp;");
#nullable restore
#line 81 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                        Write(Html.GetTooltipIcon("This is the IF Position ID entered into the Candidate screen on Porter."));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"sticky-top\">&nbsp;</th>\r\n                        <th class=\"sticky-top\">Workday&nbsp;Name&nbsp;");
#nullable restore
#line 83 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                Write(Html.GetSortIcon(SortOrder.Ascending, 2));

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"sticky-top\">Workday IF Position Id&nbsp;");
#nullable restore
#line 84 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                       Write(Html.GetTooltipIcon("This is the IF Position ID stored in Workday for the Person."));

#line default
#line hidden
#nullable disable
            // #ignored-matches tbody is where moveRowToIgnored appends rows that are ignored in
            // the browser.
            WriteLiteral("</th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody>\r\n");
#nullable restore
#line 88 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                     // Lists the ignored pairs in the same order as the main table, so the same
                     // divider rule applies.
                     foreach (var g in Model.Matches.Where(x => x.IsIgnored).OrderBy(m => m.CanName).ThenBy(m => m.WdName))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <tr");
            BeginWriteAttribute("style", " style=\"", 4538, "\"", 4635, 1);
#nullable restore
#line 89 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
// Example: main rows with CanIds 5 and 8 followed by ignored rows 8 and 9. The first ignored row
// gets no divider, because 8 equals the carried value, and the row for 9 gets one.
WriteAttributeValue("", 4546, currentCanId != 0 && currentCanId != g.CanId ? "border-top:solid 2px #999;" : "", 4546, 89, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                            <td><span");
            BeginWriteAttribute("title", " title=\"", 4676, "\"", 4696, 1);
#nullable restore
#line 90 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
WriteAttributeValue("", 4684, g.CanId, 4684, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 90 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                     Write(g.CanName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span></td>\r\n                            <td>");
#nullable restore
#line 91 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                           // Ignored rows show the plain ids, without the search link or the
                           // position-link helper. Rows moved here by the script keep their
                           // main-table cells, so they still have those links until the page is
                           // reloaded.
                           Write(g.CanFASSearchId);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                            <td>");
#nullable restore
#line 92 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                           // When the position id is null, Write outputs nothing and the cell
                           // stays empty.
                           Write(g.CanIFPositionId);

#line default
#line hidden
#nullable disable
            // The ignored table is outside the form, so these buttons cannot submit it. The cell
            // is 150px wide against 300px in the main table, and the move functions set the same
            // widths on the cells they build.
            WriteLiteral("</td>\r\n                            <td class=\"text-center\" style=\"max-width:150px\"><button class=\"btn btn-secondary un-ignore-button\" data-can-id=\"");
#nullable restore
#line 93 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                                                                                                // The Un-Ignore button carries the same data-can-id
                                                                                                                                                // and data-wd-id pair that unIgnoreClick posts back
                                                                                                                                                // to the API.
                                                                                                                                                Write(g.CanId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-wd-id=\"");
#nullable restore
#line 93 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                                                                                                                                          Write(g.WdId);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">Un-Ignore</button></td>\r\n                            <td><span");
            BeginWriteAttribute("title", " title=\"", 5088, "\"", 5107, 1);
#nullable restore
#line 94 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
WriteAttributeValue("", 5096, g.WdId, 5096, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 94 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                                Write(g.WdName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span></td>\r\n                            <td>");
#nullable restore
#line 95 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                           Write(g.WdIFPositionId);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        </tr>\r\n");
#nullable restore
#line 97 "C:\source\Porter.App\Porter.App\Views\Reports\Workday\WorkdayCandidateMerge.cshtml"
                        // This is the same bookkeeping as the main loop, and nothing reads
                        // currentCanId after this loop ends.
                        currentCanId = g.CanId;
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </tbody>\r\n            </table>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n\r\n\r\n");
            // The section body is registered here and written where the layout renders the scripts
            // section. It relies on jQuery's $ and on Bootstrap's collapse for the ignored card.
            DefineSection("scripts", async() => {
                // On load the script binds the three button classes once and then empties
                // CandidatesToMerge. Buttons that the move functions create later get their
                // handlers attached directly with .on('click'), because the load-time binding only
                // reaches elements that existed at that moment.
                WriteLiteral("\r\n    <script type=\"text/javascript\">\r\n        $(function () {\r\n            wireUpButtons();\r\n\r\n            // For some reason, the merged candidates seem to stick in this field even between page loads if using the form more than once.  Explicitly clear this field on load.\r\n            $(\'#CandidatesToMerge\').val(\'\');\r\n        });\r\n\r\n        function wireUpButtons() {\r\n            $(\".merge-button\").click(mergeClick);\r\n\r\n            $(\'.ignore-button\').click(ignoreClick);\r\n\r\n            $(\'.un-ignore-button\').click(unIgnoreClick);\r\n        }\r\n\r\n        function mergeClick(e) {\r\n            e.preventDefault();\r\n            let canId = $(this).data(\'can-id\');\r\n            let wdId = $(this).data(\'wd-id\');\r\n            let tr = $(this).parent().parent();\r\n\r\n            if ($(this).text() == \'Select\') {\r\n                $(this).text(\'De-Select\');//.addClass(\'btn-success\');\r\n                tr.addClass(\'table-success\');   // Color the table row\r\n                $(\'.merge-button[data-can-id=\"\' + canId + \'\"]:not([data-wd-id=\"\' + wdId + \'\"])\').attr(\'disabled\', \'disabled\');\r\n                updateCandidates(canId, wdId, \'add\');\r\n            } else {\r\n                // De-select button\r\n                $(this).text(\'Select\');//.removeClass(\'btn-success\');\r\n                tr.removeClass(\'table-success\');\r\n                $(\'.merge-button[data-can-id=\"\' + canId + \'\"]\').removeAttr(\'disabled\');\r\n                updateCandidates(canId, wdId, \'remove\');\r\n            }\r\n        }\r\n\r\n        function ignoreClick(e) {\r\n            e.preventDefault();\r\n            let canId = $(this).data(\'can-id\');\r\n            let wdId = $(this).data(\'wd-id\');\r\n            let $tr = $(this).parent().parent();\r\n\r\n            $.post(\"/api/WorkdayCandidateMergeIgnore\", { candidatePersonId: canId, workdayPersonId: wdId, action: \'ignore\'}, null, \"json\")\r\n                .done(function (data) {\r\n                    if (data) {\r\n                        moveRowToIgnored($tr, canId, wdId);\r\n                    } else {\r\n                        console.log(\'WorkdayCandidateMergeIgnore returned false\');\r\n                    }\r\n                })\r\n                .fail(function () {\r\n                    console.log(\'WorkdayCandidateMergeIgnore failed\');\r\n                }\r\n            );\r\n            //wireUpButtons();\r\n        }\r\n\r\n        function unIgnoreClick(e) {\r\n            e.preventDefault();\r\n            let canId = $(this).data(\'can-id\');\r\n            let wdId = $(this).data(\'wd-id\');\r\n            let $tr = $(this).parent().parent();\r\n\r\n            $.post(\"/api/WorkdayCandidateMergeIgnore\", { candidatePersonId: canId, workdayPersonId: wdId, action: \'unignore\'}, null, \"json\")\r\n                .done(function (data) {\r\n                    if (data) {\r\n                        moveRowToMain($tr, canId, wdId);\r\n                    } else {\r\n                        console.log(\'WorkdayCandidateMergeIgnore returned false\');\r\n                    }\r\n                })\r\n                .fail(function () {\r\n                    console.log(\'WorkdayCandidateMergeIgnore failed\');\r\n                }\r\n            );\r\n        }\r\n\r\n        function moveRowToIgnored($row, canId, wdId) {\r\n            // Remove the match from the selected groups, just in case.\r\n            updateCandidates(canId, wdId, \'remove\');\r\n            // An ignored selected match frees the candidate\'s other matches to be selected.\r\n            if ($row.hasClass(\'table-success\')) $(\'.merge-button[data-can-id=\"\' + canId + \'\"]\').removeAttr(\'disabled\');\r\n\r\n            let $newRow = $(\'<tr>\');\r\n            let $existingCells = $(\'td\', $row);\r\n            for (let i = 0; i < $existingCells.length; i++) {\r\n                if (i == 3) {\r\n                    // Handle button column\r\n                    let $igBtn = $(`<button class=\"btn btn-secondary un-ignore-button\" data-can-id=\"${canId}\" data-wd-id=\"${wdId}\">Un-Ignore</button>`).on(\'click\', unIgnoreClick);\r\n\r\n                    let $newCell = $(\'<td>\').addClass(\'text-center\').css(\'max-width\',\'150px\');\r\n                    $newCell.append($igBtn);\r\n                    $newRow.append($newCell);\r\n                } else {\r\n                    $newRow.append($existingCells[i]);\r\n                }\r\n            }\r\n\r\n            $(\'#ignored-matches tbody\').append($newRow);\r\n            $row.remove();\r\n        }\r\n\r\n        function moveRowToMain($row, canId, wdId) {\r\n            let $newRow = $(\'<tr style=\"border-top:solid 2px #999;\">\');\r\n            let $existingCells = $(\'td\', $row);\r\n            for (let i = 0; i < $existingCells.length; i++) {\r\n                if (i == 3) {\r\n                    // Handle button column\r\n                    let $mergeBtn = $(`<button class=\"btn btn-secondary merge-button\" data-can-id=\"${canId}\" data-wd-id=\"${wdId}\">Select</button>`).on(\'click\', mergeClick);\r\n                    let $igBtn = $(`<button class=\"btn btn-secondary ignore-button\" data-can-id=\"${canId}\" data-wd-id=\"${wdId}\">Ignore</button>`).on(\'click\', ignoreClick);\r\n\r\n                    let $newCell = $(\'<td>\').addClass(\'text-center\').css(\'max-width\',\'300px\');\r\n                    $newCell.append($mergeBtn).append($igBtn);\r\n                    $newRow.append($newCell);\r\n                } else {\r\n                    $newRow.append($existingCells[i]);\r\n                }\r\n            }\r\n\r\n            $(\'#main-table tbody\').append($newRow);\r\n            $row.remove();\r\n        }\r\n\r\n        function updateCandidates(canId, wdId, addRem) {\r\n            let set = \'[\' + canId + \':\' + wdId + \']\';\r\n            let merges = $(\'#CandidatesToMerge\').val();\r\n\r\n            if (addRem == \'add\' && !merges.includes(set))\r\n                merges += set;\r\n            else if (addRem == \'remove\' && merges.includes(set))\r\n                merges = merges.replace(set, \'\');\r\n\r\n            $(\'#CandidatesToMerge\').val(merges);\r\n\r\n            $(\'#merge-candidates-button\').prop(\'disabled\', merges.length == 0);\r\n        }\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
