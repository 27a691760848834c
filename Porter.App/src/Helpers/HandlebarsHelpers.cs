/*
 * Registers named Handlebars helpers that turn a letter's template data into HTML text: rank
 * titles, case wording, clock years, dates, pronouns, honorifics, unit lists and signature blocks.
 * Each helper reads either its template arguments or named values from the current context, such
 * as "casetype", "candidate", "aus" or "duedate". The helpers share two lookup tables built once
 * per registration call: pronoun forms by gender and long names for short rank codes. Registration
 * goes to the static Handlebars environment, so RegisterHandlebarsHelpers has to run before
 * templates that use these names are rendered. Helpers write through WriteSafeString, which emits
 * text unescaped, so model text is passed through WebUtility.HtmlEncode first.
 */
using System.Net;
using HandlebarsDotNet;
using Porter.Data.Extensions;
using static Porter.Data.Models.Constants;

namespace Porter.App.Helpers
{
    public static class HandlebarsHelpers
    {
        /// <summary>
        /// Defines every helper as a closure; the two dictionaries below are captured by the
        /// helpers that use them and are not rebuilt per render.
        /// </summary>
        public static void RegisterHandlebarsHelpers()
        {
            // Each gender maps to three forms, indexed by the integer value of a parsed
            // PronounTypes name in the "pronoun" helper. A gender outside these three keys makes
            // that lookup throw.
            Dictionary<string, string[]> pronouns = new Dictionary<string, string[]>
            {
                { "Male", new string[] { "he", "him", "his" } },
                { "Female", new string[] { "she", "her", "her" } },
                { "Non-binary", new string[] { "they", "them", "their" } },
            };
            // Short rank codes with fixed long names; "casetypewithrank" falls back to GetLongRank
            // for codes not listed here, while "rank" writes an unlisted code as it is.
            Dictionary<string, string> rankReplacements = new Dictionary<string, string>
            {
                { "AP", "Assistant Professor" },
                { "AOPN", "Associate Professor on Term (without tenure)" },
                { "AOPT", "Associate Professor with Tenure" },
                { "PROF", "Professor" },
                { "PROFPH", "Professor Phased Retirement" },
                { "LC", "Lecturer Convertible" },
            };

            // Block helper: options.Template() renders the enclosed template content, which is
            // then wrapped in a red span, for example to mark text still to be filled in.
            Handlebars.RegisterHelper("red", (writer, options, context, arguments) =>
            {
                writer.WriteSafeString($"<span style=\"color:#f00;\">{options.Template()}</span>");
            });
            // Writes a link; with one argument the link text is the URL itself, and a second
            // argument replaces only the visible text.
            Handlebars.RegisterHelper("a", (writer, context, parameters) =>
            {
                string href = (string)parameters[0];
                string text = href;

                // A null or empty URL writes nothing at all, not even the link text.
                if (string.IsNullOrEmpty(href))
                {
                    return;
                }

                if (parameters.Length > 1)
                {
                    text = (string)parameters[1];
                }

                writer.WriteSafeString($"<a href=\"{WebUtility.HtmlEncode(href)}\">{WebUtility.HtmlEncode(text)}</a>");
            });
            // Builds the case phrase from context values rather than arguments, expanding both
            // ranks first.
            Handlebars.RegisterHelper("casetypewithrank", (writer, context, parameters) =>
            {
                string caseType = (string)context["casetype"];
                string fromRank = (string)context["fromrank"];
                string toRank = (string)context["torank"];

                // Empty ranks are left as they are so that a missing rank encodes to an empty
                // string instead of being looked up.
                if (!string.IsNullOrEmpty(fromRank))
                {
                    if (rankReplacements.ContainsKey(fromRank))
                    {
                        fromRank = rankReplacements[fromRank];
                    }
                    else
                    {
                        fromRank = fromRank.GetLongRank();
                    }
                }

                if (!string.IsNullOrEmpty(toRank))
                {
                    if (rankReplacements.ContainsKey(toRank))
                    {
                        toRank = rankReplacements[toRank];
                    }
                    else
                    {
                        toRank = toRank.GetLongRank();
                    }
                }

                // Reappointment names only the current rank and external appointment only the
                // target rank; any other case type writes nothing.
                if (caseType == "Internal Reappointment")
                {
                    writer.WriteSafeString($"reappointment as {WebUtility.HtmlEncode(fromRank)}");
                }
                else if (caseType == "Internal Promotion")
                {
                    writer.WriteSafeString($"promotion from {WebUtility.HtmlEncode(fromRank)} to {WebUtility.HtmlEncode(toRank)}");
                }
                else if (caseType == "External Appointment")
                {
                    writer.WriteSafeString($"appointment as {WebUtility.HtmlEncode(toRank)}");
                }

            });

            // With no argument nothing is written; "checklist" picks a link by case type, and any
            // other argument picks a guidance link by the context's "fastapsystem" value.
            Handlebars.RegisterHelper("mrlurl", (writer, context, parameters) =>
            {
                if (parameters.Length < 1)
                {
                    return;
                }

                string urlType = (string)parameters[0];

                if (urlType == "checklist")
                {
                    string caseType = (string)context["casetype"];

                    if (caseType == "Internal Reappointment")
                    {
                        writer.WriteSafeString("<a href=\"https://faculty.example/faculty-appointments-promotions/documents-resources/materials-checklists-ladder-faculty-reappointments\">https://faculty.example/faculty-appointments-promotions/documents-resources/materials-checklists-ladder-faculty-reappointments</a>");
                    }
                    else
                    {
                        writer.WriteSafeString("<a href=\"https://faculty.example/faculty-appointments-promotions/documents-resources/materials-checklists-ladder-faculty-promotions-to-and-within-tenure-ranks\">https://faculty.example/faculty-appointments-promotions/documents-resources/materials-checklists-ladder-faculty-promotions-to-and-within-tenure-ranks</a>");
                    }
                }
                else
                {
                    string fastapSystem = (string)context["fastapsystem"];

                    // Only the exact "FASTAP 2016" value selects the first link; every other
                    // value, including null, falls to the second.
                    if (fastapSystem == "FASTAP 2016")
                    {
                        writer.WriteSafeString("<a href=\"https://faculty.example/faculty-appointments-promotions/ladder-faculty/fastap-2016-guidance-faculty\">https://faculty.example/faculty-appointments-promotions/ladder-faculty/fastap-2016-guidance-faculty</a>");
                    }
                    else
                    {
                        writer.WriteSafeString("<a href=\"https://faculty.example/faculty-appointments-promotions/ladder-faculty/fastap-2007-guidance-faculty\">https://faculty.example/faculty-appointments-promotions/ladder-faculty/fastap-2007-guidance-faculty</a>");
                    }
                }
            });
            // Computes the year on an eight-year clock from the gap between the due date and the
            // end of the future appointment; either date missing writes a red placeholder.
            Handlebars.RegisterHelper("clockyear", (writer, context, parameters) =>
            {
                DateTime? dueDate = (DateTime?)context["duedate"];
                DateTime? endDate = (DateTime?)context["futureapptenddate"];

                if (dueDate == null || endDate == null)
                {
                    writer.WriteSafeString("<span style=\"color:#f00;\">[clockyear]</span>");
                    return;
                }

                TimeSpan diff = (DateTime)endDate - (DateTime)dueDate;
                // Years are counted as 365 days and the cast truncates toward zero; for example a
                // 1000-day gap gives 8 - 2.74 = 5.26, written as 5.
                int clockYear = (int)(8.0 - diff.Days / 365.0);
                writer.WriteSafeString(clockYear);
            });
            // Same clock calculation in words, but chooses between "entering" and "finishing" the
            // year.
            Handlebars.RegisterHelper("clockyearlongform", (writer, context, parameters) =>
            {
                DateTime? dueDate = (DateTime?)context["duedate"];
                DateTime? endDate = (DateTime?)context["futureapptenddate"];

                if (dueDate == null || endDate == null)
                {
                    writer.WriteSafeString("<span style=\"color:#f00;\">[entering the X | finishing the X]</span>");
                    return;
                }

                TimeSpan diff = (DateTime)endDate - (DateTime)dueDate;
                // The due date counts as "finishing" when it lies at least 365 days from now in
                // either direction; this also shifts the base from 8 to 7. For example a 1095-day
                // gap while finishing gives 7 - 3 = 4, written as "finishing the fourth".
                bool finishing = Math.Abs((((DateTime)dueDate) - DateTime.Now).Days) >= 365;
                int clockYear = (int)((finishing ? 7.0 : 8.0) - diff.Days / 365.0);
                writer.WriteSafeString($"{(finishing ? "finishing" : "entering")} the {GetWrittenYear(clockYear)}");
            });
            Handlebars.RegisterHelper("date", (writer, context, parameters) =>
            {
                // With no argument the current date is used; an argument that is null writes
                // nothing.
                DateTime? currDate = parameters.Length < 1 ? DateTime.Now : (DateTime?)parameters[0];

                if(currDate != null)
                {
                    // The "/" in this custom format is the culture's date separator, so the output
                    // follows the current culture's separator.
                    writer.WriteSafeString(currDate.Value.ToString("MM/dd/yyyy"));
                }
            });
            Handlebars.RegisterHelper("datepart", (writer, context, parameters) =>
            {
                if (parameters.Length < 1)
                {
                    return;
                }

                // The first argument names the part; with no second argument the part is taken
                // from the current date.
                string dateType = (string)parameters[0];
                DateTime itemDate = DateTime.Now;

                if (parameters.Length > 1)
                {
                    // A date value from the model is used as it is; text goes to DateTime.Parse,
                    // which uses the current culture and throws on text it cannot read. An
                    // unknown part name writes an empty string.
                    itemDate = parameters[1] is DateTime date ? date : DateTime.Parse((string)parameters[1]);
                }

                // Parts are written without zero padding, so March gives "3" rather than "03".
                string dateReplacement = string.Empty;

                if (dateType == "year")
                {
                    dateReplacement = itemDate.Year.ToString();
                }
                else if (dateType == "month")
                {
                    dateReplacement = itemDate.Month.ToString();
                }
                else if (dateType == "day")
                {
                    dateReplacement = itemDate.Day.ToString();
                }

                writer.WriteSafeString(dateReplacement);
            });
            // Writes a phrase naming every academic unit from the context's "aus" list, grouped by
            // type in sorted type order, such as "Departments of A and B and Program in C".
            Handlebars.RegisterHelper("departments", (writer, context, parameters) =>
            {
                List<Porter.App.Models.LetterTemplates.LetterTemplateAcademicUnit> aus = (List<Porter.App.Models.LetterTemplates.LetterTemplateAcademicUnit>)context["aus"];

                if (aus != null && aus.Any())
                {
                    string result = string.Empty;
                    // Distinct types, sorted, fix the order of the groups; each group gathers the
                    // units of one type in list order.
                    List<string> auTypes = aus.Select(x => x.type).Distinct().Order().ToList();
                    int auTypesCount = auTypes.Count();

                    for (int j = 0; j < auTypesCount; j++)
                    {
                        List<Porter.App.Models.LetterTemplates.LetterTemplateAcademicUnit> typedAus = aus.Where(x => x.type == auTypes[j]).ToList();
                        int typedAusCount = typedAus != null ? typedAus.Count() : 0;

                        if (typedAusCount > 0)
                        {
                            // The type is made plural when the group holds more than one unit, and
                            // "Program" takes "in" while every other type takes "of".
                            result += $"{WebUtility.HtmlEncode(auTypes[j])}{(typedAus.Count() > 1 ? "s" : "")}{(auTypes[j] == "Program" ? " in " : " of ")}";

                            for (int i = 0; i < typedAusCount; i++)
                            {
                                // Two names are joined by " and "; three or more get commas with
                                // "and " before the last, so A, B, C yields "A, B, and C".
                                result += $"{WebUtility.HtmlEncode(typedAus[i].name)}{(i + 1 < typedAusCount ? (typedAusCount == 2 ? " " : ", ") : "")}{(i + 2 == typedAusCount ? "and " : "")}";
                            }
                        }

                        // Groups are joined the same way: commas between earlier groups and " and
                        // " before the last; a single group adds nothing.
                        result += $"{(j + 2 < auTypesCount ? ", " : "")}{(j + 2 == auTypesCount ? " and " : "")}";
                    }

                    writer.WriteSafeString(result);
                }
            });
            // Reads a count pair from the context, with index 0 counted as departments and index 1
            // as programs, so the array needs at least two entries.
            Handlebars.RegisterHelper("deptorprog", (writer, context, parameters) =>
            {
                int[] auTypes = (int[])context["autypes"];
                string result = string.Empty;

                // Both kinds present gives "units"; one kind gives its name, made plural above a
                // count of one; both zero writes an empty string.
                if (auTypes[0] > 0 && auTypes[1] > 0)
                {
                    result += "units";
                }
                else if (auTypes[0] > 0)
                {
                    result += $"department{(auTypes[0] > 1 ? "s" : "")}";
                }
                else if (auTypes[1] > 0)
                {
                    result += $"program{(auTypes[1] > 1 ? "s" : "")}";
                }

                writer.WriteSafeString(result);
            });
            // Joins a list with the given separator; the items are HTML-encoded but the separator
            // is written as given, and fewer than two arguments writes nothing.
            Handlebars.RegisterHelper("joinlist", (writer, context, parameters) =>
            {
                if (parameters.Length < 2)
                {
                    return;
                }

                string separator = (string)parameters[0];
                List<string> strings = (List<string>)parameters[1];

                writer.WriteSafeString(string.Join(separator, strings.Select(s => WebUtility.HtmlEncode(s))));
            });
            // A due date in January through June gives "August", July onward gives "February"; a
            // missing date writes a red placeholder naming both.
            Handlebars.RegisterHelper("lettermonth", (writer, context, parameters) =>
            {
                DateTime? currDate = (DateTime?)context["duedate"];

                if (currDate != null)
                {
                    writer.WriteSafeString(((DateTime)currDate).Month < 7 ? "August" : "February");
                }
                else
                {
                    writer.WriteSafeString("<span style=\"color:#f00;\">[February|August]</span>");
                }
            });
            // Only internal reappointments vary, by the "isfullreview" flag; every other case type
            // gets "thorough".
            Handlebars.RegisterHelper("mrlinstreviewtype", (writer, context, parameters) =>
            {
                string caseType = (string)context["casetype"];
                bool isFullReview = (bool)context["isfullreview"];

                if (caseType == "Internal Reappointment")
                {
                    writer.WriteSafeString(isFullReview ? "full" : "chair's");
                }
                else
                {
                    writer.WriteSafeString("thorough");
                }
            });
            // Writes the second or third argument depending on the first, and needs exactly three
            // arguments; the chosen text is written without encoding.
            Handlebars.RegisterHelper("pickone", (writer, context, parameters) =>
            {
                if (parameters.Count() != 3)
                {
                    return;
                }
                bool val = (bool)parameters[0];
                

                writer.WriteSafeString(val ? (string)parameters[1] : (string)parameters[2]);
            });
            // A missing candidate or gender counts as non-binary, which takes "have"; any other
            // gender value takes "has".
            Handlebars.RegisterHelper("possessive", (writer, context, parameters) =>
            {
                var gender = ((Porter.App.Models.LetterTemplates.LetterTemplateCandidate)context["candidate"])?.gender ?? "Non-binary";

                writer.WriteSafeString(gender == "Non-binary" ? "have" : "has");
            });
            // Writes the candidate's title and last name, with the first name in between when the
            // optional first argument is true.
            Handlebars.RegisterHelper("professor", (writer, context, parameters) =>
            {
                bool showfirstname = false;

                if (parameters.Count() > 0)
                {
                    showfirstname = (bool)parameters[0];
                }

                int personId = (int)context["personid"];
                string caseType = (string)context["casetype"];
                string fromrank = (string)context["fromrank"];
                Porter.App.Models.LetterTemplates.LetterTemplateCandidate candidate = (Porter.App.Models.LetterTemplates.LetterTemplateCandidate)context["candidate"];
                string rankatcurrent = candidate?.rankatcurrent;

                // The && parts bind before ||: an external appointment gets "Professor" when the
                // current rank contains "Professor" in any casing; any other case type gets it
                // unless the from-rank contains "Lect" (case-sensitive), and a null from-rank also
                // gets it.
                if (caseType == "External Appointment" && candidate?.rankatcurrent?.Contains("Professor", StringComparison.OrdinalIgnoreCase) == true ||
                    caseType != "External Appointment" && fromrank?.Contains("Lect") != true)
                {
                    writer.WriteSafeString("Professor ");
                }
                else
                {
                    // Otherwise "Dr." takes precedence over gender, and a gender other than "Male"
                    // or "Female" gets "Mx.".
                    if (candidate.isdr)
                    {
                        writer.WriteSafeString("Dr. ");
                    }
                    else if (candidate.gender == "Male")
                    {
                        writer.WriteSafeString("Mr. ");
                    }
                    else if (candidate.gender == "Female")
                    {
                        writer.WriteSafeString("Ms. ");
                    }
                    else
                    {
                        writer.WriteSafeString("Mx. ");
                    }
                }

                if (showfirstname)
                {
                    writer.WriteSafeString($"{WebUtility.HtmlEncode(candidate.firstname)} ");
                }

                writer.WriteSafeString(WebUtility.HtmlEncode(candidate.lastname));
            });
            // Writes one pronoun form for the candidate's gender; the first argument is a
            // PronounTypes member name and the optional second turns on title casing.
            Handlebars.RegisterHelper("pronoun", (writer, context, parameters) =>
            {
                if (parameters.Length < 1)
                {
                    return;
                }

                string type = (string)parameters[0];
                bool casing = parameters.Length > 1 ? (bool)parameters[1] : false;
                Porter.App.Models.LetterTemplates.LetterTemplateCandidate candidate = (Porter.App.Models.LetterTemplates.LetterTemplateCandidate)context["candidate"];
                // A missing candidate or gender falls back to the "Non-binary" forms, while an
                // unknown gender string throws on lookup.
                string gender = candidate?.gender ?? "Non-binary";

                if (!string.IsNullOrWhiteSpace(type))
                {
                    if (casing)
                    {
                        var cinfo = new System.Globalization.CultureInfo("en-US", false);
                        var textInfo = cinfo.TextInfo;

                        // Enum.Parse throws on a name that is not a PronounTypes member, and the
                        // parsed value must be 0 to 2 to index the three forms. ToTitleCase
                        // capitalizes the first letter, so "he" becomes "He".
                        writer.WriteSafeString(textInfo.ToTitleCase(pronouns[gender][(int)Enum.Parse(typeof(PronounTypes), type)]));
                    }
                    else
                    {
                        writer.WriteSafeString(pronouns[gender][(int)Enum.Parse(typeof(PronounTypes), type)]);
                    }
                }
            });
            // Expands a rank code by the table above; a missing or empty argument writes nothing.
            Handlebars.RegisterHelper("rank", (writer, context, parameters) =>
            {
                if (parameters.Length < 1 || string.IsNullOrEmpty((string?)parameters[0]))
                {
                    return;
                }

                string rank = (string)parameters[0];

                if (rankReplacements.ContainsKey(rank))
                {
                    // Table names are fixed text and are written directly, while an unlisted code
                    // is HTML-encoded.
                    writer.WriteSafeString(rankReplacements[rank]);
                }
                else
                {
                    writer.WriteSafeString(WebUtility.HtmlEncode(rank));
                }
            });
            // Always writes a red placeholder, with the usual months chosen by the context's
            // academic-year flag.
            Handlebars.RegisterHelper("responsedeadline", (writer, context, parameters) =>
            {
                bool isAcademicYear = (bool)context["isacademicyear"];

                writer.WriteSafeString($"<span style=\"color:#f00;\">[response deadline (at least 6 weeks prior to the TAC date, normally in {(isAcademicYear ? "October/November" : "April/May")})]</span>");
            });
            Handlebars.RegisterHelper("rilfastapstandard", (writer, context, parameters) =>
            {
                // The standards table is rebuilt on each call; a system value outside its three
                // keys throws KeyNotFoundException, and a null value throws.
                string fastapSystem = (string)context["actingfastapsystem"];
                Dictionary<string, string> standards = new Dictionary<string, string>
                {
                    { "N/A", "<span style=\"color:#f00;\">[insert tenure standard language here]</span>" },
                    { "FASTAP 2007", "stand in competition with the foremost leaders in their fields throughout the world." },
                    { "FASTAP 2016", "stand among the foremost leaders in the world in a broad field of knowledge." },
                };

                writer.WriteSafeString(standards[fastapSystem]);
            });
            // Writes one signature block per academic unit, in list order, ending each block with
            // two line breaks.
            Handlebars.RegisterHelper("signatory", (writer, context, parameters) =>
            {
                List<Porter.App.Models.LetterTemplates.LetterTemplateAcademicUnit> aus = (List<Porter.App.Models.LetterTemplates.LetterTemplateAcademicUnit>)context["aus"];

                if (aus == null || aus.Count == 0)
                {
                    return;
                }

                foreach (Porter.App.Models.LetterTemplates.LetterTemplateAcademicUnit au in aus)
                {
                    // Units without a chair name are skipped, so a list where no unit has a chair
                    // writes nothing.
                    if (!string.IsNullOrEmpty(au.chairname))
                    {
                        writer.WriteSafeString($"{WebUtility.HtmlEncode(au.chairname)}<br />{WebUtility.HtmlEncode(au.chairrole)}, {WebUtility.HtmlEncode(au.type)} {(au.type == "Program" ? "in" : "of")} {WebUtility.HtmlEncode(au.name)}<br /><br />");
                    }
                }
            });
        }

        /// <summary>
        /// Spells 1 to 9 as ordinal words for "clockyearlongform"; any other value falls to the
        /// default, so 0 gives "0th" and 10 gives "10th".
        /// </summary>
        private static string GetWrittenYear(int years)
        {
            switch (years)
            {
                case 1:
                    return "first";
                case 2:
                    return "second";
                case 3:
                    return "third";
                case 4:
                    return "fourth";
                case 5:
                    return "fifth";
                case 6:
                    return "sixth";
                case 7:
                    return "seventh";
                case 8:
                    return "eighth";
                case 9:
                    return "ninth";
                default:
                    return $"{years}th";
            }
        }
    }
}
