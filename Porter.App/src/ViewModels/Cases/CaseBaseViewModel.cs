/*
 * Shapes case data for the case views: the outer class carries the option lists for drop-downs,
 * Case holds the bound and validated form fields plus read-only display values, and Vote holds one
 * voting event on a case. Case builds its department and division summaries from its Votes, not
 * from DepartmentIds, so those strings only show units attached to votes. Vote turns its own
 * fields into HTML fragments with entities, tags and tooltips, which only render as intended if
 * written without further encoding. TacSortOrder gives a fixed ranking for ordering votes by
 * voting body.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Porter.Data.Models;
using Porter.App.Validation;
using System.ComponentModel.DataAnnotations;
using Porter.Data.Extensions;
using System.Net;
using System.Text;

namespace Porter.App.ViewModels.Cases
{
    public class CaseBaseViewModel : Referrable
    {
        /// <summary>
        /// Option lists for drop-downs; none is set in this class, so each stays null until a
        /// subclass or caller fills it.
        /// </summary>
        public IEnumerable<SelectListItem> CancellationReasons { get; set; }
        public IEnumerable<SelectListItem> CaseTypes { get; set; }
        public IEnumerable<SelectListItem> Departments { get; set; }
        public IEnumerable<SelectListItem> Divisions { get; set; }
        public IEnumerable<SelectListItem> FASTAPSystems { get; set; }
        public IEnumerable<SelectListItem> FromRanks { get; set; }
        public IEnumerable<SelectListItem> ToRanks { get; set; }
        public IEnumerable<SelectListItem> NextSteps { get; set; }
        public IEnumerable<SelectListItem> VotingBodyTypes { get; set; }
        public IEnumerable<SelectListItem> FinalStatuses { get; set; }

        public class Case
        {
            /// <summary>
            /// Starts both lists empty so the display getters and model binding have a list to work
            /// with; DepartmentDisplay and DivisionDisplay would throw on a null Votes.
            /// </summary>
            public Case()
            {
                Votes = [];
                DepartmentIds = [];
            }

            public int Id { get; set; }
            /// <summary>
            /// Nullable so an unselected person binds as null and fails Required with this message;
            /// a plain int would default to 0 and always pass.
            /// </summary>
            [Required(ErrorMessage = "Please select a Person from the list")]
            public int? PersonId { get; set; }
            public int? MilestoneId { get; set; }
            public int? SearchId { get; set; }
            public string? SearchDisplay { get; set; }
            [Required]
            [StringLength(50)]
            [Display(Name = "FASTAP System")]
            public string FASTAPSystem { get; set; }
            public string? InternalFASTAPSystem { get; set; }
            public bool IsEminenceException { get; set; }
            [StringLength(50)]
            [Display(Name = "From Rank")]
            public string? FromRank { get; set; }
            [Required]
            [StringLength(50)]
            [Display(Name = "To Rank")]
            public string ToRank { get; set; }
            [Required]
            [StringLength(50)]
            [Display(Name = "Case Type")]
            public string CaseType { get; set; }
            [Required]
            [StringLength(50)]
            public string NextStep { get; set; }
            [Display(Name = "Review Deadline")]
            [Required]
            [RealDate]
            public DateTime? DueDate { get; set; }
            [StringLength(50)]
            public string? CancellationReason { get; set; }
            public string? Notes { get; set; }
            [Display(Name = "IF Case ID")]
            public int? IFCaseId { get; set; }
            public DateTime? FutureApptStartDate { get; set; }
            public bool IsFutureApptStartDateLocked { get; set; }
            public DateTime? FutureApptEndDate { get; set; }
            public bool IsFutureApptEndDateLocked { get; set; }
            public bool IsFullReview { get; set; }
            /// <summary>
            /// Required only rejects a null list; an empty list passes this check.
            /// </summary>
            [Required]
            [Display(Name = "Department(s)")]
            public List<int> DepartmentIds { get; set; }

            // Display-related properties
            public string? Division { get; set; }
            public int? AcademicFallOfYear { get; set; }
            public DateTime? TacDate { get; set; }
            public string? PersonName { get; set; }
            public string? FinalStatus { get; set; }

            /// <summary>
            /// Exact, case-sensitive match on the literal "Finished"; a null NextStep gives false.
            /// </summary>
            public bool IsFinished { get => NextStep == "Finished"; }
            public string CaseCssClass { get => FinalStatus.GetFinalStatusCssClass(); } 
            /// <summary>
            /// Takes the distinct unit names from votes that have an AcademicUnit, sorts them and
            /// joins them with "; ". Votes on Physics, Chemistry and Physics yield "Chemistry;
            /// Physics", and no such votes give an empty string.
            /// </summary>
            public string? DepartmentDisplay { get
                {
                    return string.Join("; ", Votes.Where(v => v.AcademicUnit != null).Select(v => v.AcademicUnit.AcademicUnitName).Distinct().OrderBy(a => a));
                } 
            }
            /// <summary>
            /// Works the same way as DepartmentDisplay, but over each unit's PrimaryArea.
            /// </summary>
            public string? DivisionDisplay
            {
                get
                {
                    return string.Join("; ", Votes.Where(v => v.AcademicUnit != null).Select(v => v.AcademicUnit.PrimaryArea).Distinct().OrderBy(a => a));
                }
            }


            public List<Vote> Votes { get; set; }
        }
        
        public class Vote
        {
            /// <summary>
            /// Starts the participant map empty so VoteParticipantDisplay can enumerate its keys.
            /// </summary>
            public Vote()
            {
                VoteParticipants = [];
            }
            public int Id { get; set; }
            public string VotingBody { get; set; }
            public string VotingBodyType { get; set; }
            [RealDate]
            public DateTime? VoteDate { get; set; }
            public bool IsTentativeDate { get; set; }
            /// <summary>
            /// Null means no verdict is recorded; a false value still counts as recorded.
            /// </summary>
            public bool? Verdict { get; set; }
            public bool IsVerdictOnly { get; set; }
            public bool IsCanceled { get; set; }
            public string? Notes { get; set; }
            public AcademicUnit AcademicUnit { get; set; }
            /// <summary>
            /// Maps a role code such as LR or SR to a participant text. VoteParticipantDisplay
            /// knows six codes, and any other code still appears, just with an empty tooltip.
            /// </summary>
            public Dictionary<string, string?> VoteParticipants { get; set; }
            public int VotingBodyTypeSortOrder { get; set; }

            #region Display Properties
            /// <summary>
            /// There are three cases: a date gives the formatted date, plus "&amp;nbsp;(?)" when
            /// tentative; no date but tentative gives just "(?)"; anything else gives a lone
            /// non-breaking space so the cell is not empty.
            /// </summary>
            public string VoteDateDisplay { get
                {
                    if (VoteDate != null)
                    {
                        return (VoteDate.Value.GetDateDisplay() + (IsTentativeDate ? "&nbsp;(?)" : ""));
                    }
                    else if (IsTentativeDate)
                    {
                        return "(?)";
                    }
                    else
                    {
                        return "&nbsp;";
                    }
                } }
            /// <summary>
            /// A cancellation outranks any verdict, so a canceled vote shows "Canceled" even when
            /// Verdict is set; false has a value and goes to the yes/no formatter.
            /// </summary>
            public string VoteVerdictDisplay { get
                {
                    if (IsCanceled == true)
                    {
                        return "Canceled";
                    }
                    else if (Verdict.HasValue)
                    {
                        return Verdict.GetBooleanYesNoDisplay();
                    }
                    else
                    {
                        return "&nbsp;";
                    }
                } 
            } 

            /// <summary>
            /// Builds one HTML entry per participant in key order: a tooltip span with the bold
            /// code, then the encoded participant text, then spaced non-breaking spaces. The spaces
            /// also trail the last entry.
            /// </summary>
            public string VoteParticipantDisplay { 
                get
                {
                    StringBuilder sb = new StringBuilder();
                    // Uses default string ordering, so a map of {SR: A, LR: B} renders LR before
                    // SR.
                    foreach (var key in VoteParticipants.Keys.OrderBy(k => k))
                    {
                        // Stays empty for unknown codes, which gives a span with an empty title.
                        string keyValue = "";
                        switch (key)
                        {
                            case "LR":
                                keyValue = "LR = Lead Reader";
                                break;
                            case "P":
                                keyValue = "P = Presenter";
                                break;
                            case "PR":
                                keyValue = "PR = Primary Reviewer";
                                break;
                            case "SC":
                                keyValue = "SC = Subcommittee";
                                break;
                            case "SR":
                                keyValue = "SR = Secondary Reviewer";
                                break;
                            case "R":
                                keyValue = "R = Recused";
                                break;
                            default:
                                break;
                        }
                        // Only the code and the value are HTML-encoded. keyValue is inserted as
                        // is; it can only be one of the fixed strings above or empty.
                        sb.Append("<span data-toggle=\"tooltip\" data-placement=\"top\" title=\"" + keyValue + "\">" + "<strong>" +  WebUtility.HtmlEncode(key) + ":</strong></span> ");
                        sb.Append(WebUtility.HtmlEncode(VoteParticipants[key]));
                        sb.Append(" &nbsp; &nbsp; &nbsp; ");
                    }
                    if (!String.IsNullOrEmpty(Notes))
                    {
                        // The line break goes in only when participants were written, so notes
                        // with no participants start the output without a leading break.
                        if (VoteParticipants.Any())
                        {
                            sb.Append("<br />");
                        }
                        // Encoding is applied to the result of FirstXChars(100), so that call
                        // works on raw text and cannot split an encoded entity.
                        sb.Append("<strong>Notes:</strong> " + WebUtility.HtmlEncode(Notes.FirstXChars(100)));
                    }
                    return sb.ToString();
                } 
            }

            /// <summary>
            /// Fixed rank for ordering votes: HTAC 1, SSTAC 2, TACBS 3, PSETAC 4, and 5 for any
            /// other body, including a null VotingBody. Unknown bodies therefore sort last and tie
            /// with one another.
            /// </summary>
            public int TacSortOrder
            {
                get
                {
                    switch(VotingBody)
                    {
                        case "HTAC":
                            return 1;
                        case "SSTAC":
                            return 2;
                        case "TACBS":
                            return 3;
                        case "PSETAC":
                            return 4;
                        default:
                            return 5;
                    }
                }
            }

            #endregion


        }
    }
}
