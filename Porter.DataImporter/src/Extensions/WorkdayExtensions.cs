/*
 * Extension helpers for imported Workday values: parsing text into an optional integer and
 * removing a country suffix from demographic text.
 */
using Porter.DataImporter.Extensions;
using Porter.DataImporter.Models;
using Porter.DataImporter.Workday.PersonService;
using System;

namespace Porter.DataImporter.Extensions
{
	public static class WorkdayExtensions
	{
		public static bool EqualTo(this WorkdayPerson origPerson, Report_EntryType compareablePerson)
		{
			return true;
		}
		/// <summary>
		/// Returns null instead of throwing for null, empty, non-numeric or out-of-range text: "42"
		/// gives 42, while "4.2" gives null.
		/// </summary>
		public static int? ToNullableInt(this string s)
		{
			if (int.TryParse(s, out int c)) return c;
			return null;
		}



		/// <summary>
		/// Null passes through, and every occurrence of the suffix is removed, so "X (United States
		/// of America)" becomes "X".
		/// </summary>
		public static string CleanDemoValue(this string val)
		{
			if (val == null) return null;
			return val.Replace(" (United States of America)", "");
		}
	}
}
