/*
 * Collects string helpers: accent folding through a fixed series of precompiled regexes held in
 * static fields, a check that two seven-character strings lead with the same or adjacent numbers,
 * truncation, URL encoding, joining non-empty pieces, conversion between Pascal case and dashed or
 * spaced text, and HTML output that will not wrap.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;

namespace Porter.Data.Extensions;

public static class StringExtensions
{
   /// <summary>
   /// Because matching ignores case, each class also catches capitals it does not list, such as À
   /// for rxA.
   /// </summary>
   public static readonly RegexOptions rxOpts = RegexOptions.IgnoreCase | RegexOptions.Compiled;
   public static readonly Regex rxA = new Regex("[àáâãäå]", rxOpts);
   public static readonly Regex rxC = new Regex("[çÇ]", rxOpts);
   public static readonly Regex rxE = new Regex("[èÈëËéÉêÊ]", rxOpts);
   public static readonly Regex rxI = new Regex("[ìÌïÏíÍîÎ]", rxOpts);
   public static readonly Regex rxN = new Regex("[ñÑ]", rxOpts);
   public static readonly Regex rxO = new Regex("[òÒöÖóÓôÔõÕ]", rxOpts);
   public static readonly Regex rxU = new Regex("[ùÙüÜúÚûÛ]", rxOpts);
   public static readonly Regex rxY = new Regex("[ÿŸýÝ]", rxOpts);

   public static bool IsNullOrEmpty(this string value)
   {
      return string.IsNullOrEmpty(value);
   }

   /// <summary>
   /// Each match becomes a lowercase ASCII letter, so É turns into e while unaccented letters keep
   /// their case; only the listed vowels, c, n and y are folded.
   /// </summary>
   public static string NormalizeUnicodeString(this string input)
   {
      if (!input.IsNullOrEmpty())
      {
         input = rxA.Replace(input, "a");
         input = rxC.Replace(input, "c");
         input = rxE.Replace(input, "e");
         input = rxI.Replace(input, "i");
         input = rxN.Replace(input, "n");
         input = rxO.Replace(input, "o");
         input = rxU.Replace(input, "u");
         input = rxY.Replace(input, "y");
      }
      return input;
   }

   /// <summary>
   /// Returns true only when both strings are exactly seven characters long, their first four
   /// characters parse as integers, and thisYear's number equals initYear's or is one greater; a
   /// leading 1001 against 1000 is true, 1000 against 1001 is false.
   /// </summary>
   public static bool IsNearInitYear(this string thisYear, string initYear)
   {
      if (string.IsNullOrEmpty(thisYear) ||
          string.IsNullOrEmpty(initYear) ||
          thisYear.Length != 7 ||
          initYear.Length != 7)
      {
         return false;
      }
      if (!Int32.TryParse(thisYear.Substring(0, 4), out int num1))
      {
         return false;
      }
      if (!Int32.TryParse(initYear.Substring(0, 4), out int num2))
      {
         return false;
      }
      if (num1 == num2 || num1 - 1 == num2)
      {
         return true;
      }
      return false;
   }

   /// <summary>
   /// Null, empty or already short input passes through unchanged.
   /// </summary>
   public static string Truncate(this string input, int maxLength)
   {
      if (string.IsNullOrEmpty(input) || input.Length <= maxLength)
      {
         return input;
      }
      return input.Substring(0, maxLength);
   }

   /// <summary>
   /// UrlEncode turns spaces into '+' and escapes reserved characters.
   /// </summary>
   public static string ToQueryString(this string input)
   {
      return HttpUtility.UrlEncode(input);
   }

   /// <summary>
   /// Null or empty pieces are skipped, so no doubled separators appear; "a".JoinStrings(", ",
   /// null, "b") gives "a, b".
   /// </summary>
   public static string JoinStrings(this string input, string separator, params string[] additionalPieces)
   {
      string combinedStrings = string.Empty;

      if (!input.IsNullOrEmpty())
      {
         combinedStrings = input;
      }

      if (additionalPieces != null)
      {
         foreach (var str in additionalPieces)
         {
            if (!string.IsNullOrEmpty(str))
            {
               combinedStrings += separator + str;
            }
         }
      }

      // An empty input leaves a leading separator before the first kept piece, which is removed
      // here: "" with "-", "x", "y" builds "-x-y" and returns "x-y".
      if (combinedStrings.StartsWith(separator))
      {
         combinedStrings = combinedStrings.Substring(separator.Length);
      }
      return combinedStrings;
   }
   public static string ConvertPascalToDashed(this string pascalString)
   {
      return ConvertPascalToDelimited(pascalString, "-", true);
   }

   public static string ConvertPascalToSpaced(this string pascalString)
   {
      return ConvertPascalToDelimited(pascalString, " ");
   }

   public static string ConvertPascalToDelimited(this string pascalString, string delimiter, bool toLower = false)
   {
      string ret = "";
      if (string.IsNullOrEmpty(pascalString))
      {
         return pascalString;
      }
      char[] charArray = pascalString.Trim().ToCharArray();
      ret += charArray[0].ToString();

      // Every uppercase letter gets its own delimiter, so "UserID" becomes "User-I-D", or
      // "user-i-d" in dashed form.
      for (int i = 1; i < charArray.Length; i++)
      {
         // A space is swapped for the delimiter and the next character is copied and skipped, so
         // "Hire Date" becomes "Hire-Date" rather than "Hire--Date".
         if (charArray[i] == ' ')
         {
            ret += delimiter + charArray[i + 1].ToString();
            i++;
         }
         else
         {
            // handle things that are capitalized without the pattern 
            ret += char.IsUpper(charArray[i]) ? delimiter + charArray[i].ToString() : charArray[i].ToString();
         }
      }
      if (toLower)
      {
         ret = ret.ToLower();
      }
      return ret;
   }
   public static string ConvertDashedToPascal(this string dashedString, bool includeSpaces = false)
   {
      if (string.IsNullOrEmpty(dashedString))
      {
         return dashedString;
      }
      TextInfo ti = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo;
      string ret = "";
      // ToTitleCase uses the current thread culture and leaves all-uppercase words alone, so
      // "first-name" gives "FirstName" and "API-key" gives "APIKey".
      ret = ti.ToTitleCase(dashedString.Trim().Replace('-', ' '));
      if (!includeSpaces)
      {
         ret = ret.Replace(" ", "");
      }
      return ret;
   }

   public static string NonBreakify(this string input)
   {
      if (string.IsNullOrEmpty(input))
      {
         return input;
      }
      // Swapping in &nbsp; and the non-breaking hyphen entity keeps the text on one line when
      // rendered as HTML.
      return input.Replace(" ", "&nbsp;").Replace("-", "&#8209;");
   }

   // Will add 1 ellipses to the last character if it truncates anything, otherwise returns str.
   public static string FirstXChars(this string str, int maxLength)
   {
      if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
      {
         return str;
      }
      else
      {
         // The ellipsis takes the last slot, so the result is exactly maxLength characters:
         // "abcdef" with 4 gives "abc…".
         return str.Substring(0, maxLength - 1) + "…";
      }
   }
}
