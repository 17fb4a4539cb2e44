/*
 * Checks page text as a comma-separated list of page numbers and from-to ranges, using a regular
 * expression kept in static fields that every instance shares.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    public class PagesValidationRule : ValidationRule
    {
        public static string Pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                _pattern = value;
                _regex = new Regex(_pattern, RegexOptions.IgnoreCase);
            }
        }

        //Pattern of Regex expression for matching comma separated page numbers and page ranges
        private static string _pattern;

        public static Regex _regex;

        public PagesValidationRule()
        {
            // The pattern accepts "1,3-5,8" and rejects an empty string, spaces as in "1, 3", a
            // trailing comma and "3-". The numbers are not compared, so "5-3" passes. Each new
            // rule resets the static pattern and replaces any value set through Pattern.
            _pattern = @"^([0-9]+|[0-9]+-[0-9]+)(,([0-9]+|[0-9]+-[0-9]+))*$";
            _regex = new Regex(_pattern, RegexOptions.IgnoreCase);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if( value == null ||  !_regex.Match( value.ToString() ).Success )
            {
                return new ValidationResult(false, "The format of the pages is not valid");
            }

            return new ValidationResult(true, null);
        }
    }
}
