/*
 * Maps between display strings and short codes: enum names to spaced lookup text, faculty rank
 * titles to and from abbreviations, and division names to TAC codes. Each dictionary is built
 * fresh on every call, and lookups use the default case-sensitive string comparison. The rank
 * methods return null for null or empty input and pass unknown values through unchanged, so
 * calling either one on a value that is already in the target form returns it as is. The division
 * lookup returns null for unknown names instead.
 */
using System.Collections.Generic;
using System.Linq;

namespace Porter.Data.Extensions
{
    public static class LookupExtensions
    {
        public static string ToDbLookupValue(this System.Enum enumThing)
        {
            // Uses the enum member's name, not its numeric value, as input to
            // ConvertPascalToSpaced.
            return enumThing.ToString().ConvertPascalToSpaced();
        }

        public static string GetShortRank(this string longRank)
        {
            var shortRankDict = new Dictionary<string, string>
            {
                { "Associate Professor on Term", "AOPN" },
                { "Associate Professor Tenure", "AOPT" },
                { "Assistant Professor", "AP" },
                { "Professor", "PROF" },
                { "Professor Phased Retirement", "PROFPH" },
                { "Lecturer Convertible", "LC" }
            };

            if (string.IsNullOrEmpty(longRank))
            {
                return null;
            }
            else if (!shortRankDict.ContainsKey(longRank))
            {
                // An unknown title comes back unchanged, e.g. "AP".GetShortRank() returns "AP".
                return longRank;
            }
            else return shortRankDict[longRank];
        }

        public static string GetLongRank(this string shortRank)
        {
            var longRankDict = new Dictionary<string, string>
            {
                { "AOPN", "Associate Professor on Term" },
                { "AOPT", "Associate Professor Tenure" },
                { "AP", "Assistant Professor" },
                { "PROF", "Professor" },
                { "PROFPH", "Professor Phased Retirement" },
                { "LC", "Lecturer Convertible" }
            };

            if (string.IsNullOrEmpty(shortRank))
            {
                return null;
            }
            else if (!longRankDict.ContainsKey(shortRank))
            {
                // An unknown code comes back unchanged, so a full title passed in returns itself.
                return shortRank;
            }
            else return longRankDict[shortRank];
        }

		public static string GetTacCodeFromDivision(this string fasDivisionName)
		{
			if (string.IsNullOrEmpty(fasDivisionName))
			{
				return null;
			}

			// Several divisions share a code (Biological Science and Medical School both map to
			// TACBS, and Physical Science and the engineering school both map to PSETAC), so a
			// code cannot be mapped back to a single division.
			var tacCodeDict = new Dictionary<string, string>
			{
				{ "Biological Science", "TACBS" },
				{ "Humanities", "HTAC" },
				{ "Medical School", "TACBS" },
				{ "Physical Science", "PSETAC" },
                { "School of Engineering & Applied Science", "PSETAC" },
				{ "Social Science", "SSTAC" }
			};

			if (!tacCodeDict.ContainsKey(fasDivisionName))
			{
				return null;
			}
			else return tacCodeDict[fasDivisionName];
		}

		public static List<string> GetTacCodeFromDivision(this List<string> fasDivisionNames)
		{
			// A null or empty list gives null, not an empty list.
			if (fasDivisionNames == null || !fasDivisionNames.Any())
			{
				return null;
			}
			var tacCodes = new List<string>();

			foreach (string name in fasDivisionNames)
			{
				// Unmatched or null names add null entries, so the result keeps the input's count
				// and order.
				tacCodes.Add(name.GetTacCodeFromDivision());
			}

			return tacCodes;
		}
	}
}
