/*
 * Splits the bound string into tags and text and builds one span per text piece, keeping a flag
 * for whether the text sits inside a link.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DorsaNo.Converters
{
    /// <summary>
    /// Turns short HTML into a FormattedString: the tags are not shown, the text between them
    /// becomes plain spans, and the text of a link is underlined.
    /// </summary>
    public class HtmlLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();
            var isLink = false;

            // The capturing group keeps each tag as its own part: "Forgotten your password?
            // <a>Reset it here</a>." gives the text, "<a>", "Reset it here", "</a>" and ".", so
            // only the middle span is underlined; null or non-string input gives an empty
            // FormattedString.
            foreach (var part in Regex.Split(value as string ?? string.Empty, "(<[^>]*>)"))
            {
                if (part.StartsWith("<"))
                {
                    // Matches <a>, </a> and <a href=...> but not tags such as <abbr>; any other
                    // tag is dropped without changing the flag.
                    if (Regex.IsMatch(part, @"^</?a\b", RegexOptions.IgnoreCase))
                    {
                        isLink = !part.StartsWith("</");
                    }
                }
                else if (part.Length > 0)
                {
                    // Entities are decoded only after splitting, so an encoded &lt; in the text is
                    // never taken for a tag.
                    formattedString.Spans.Add(new Span
                    {
                        Text = WebUtility.HtmlDecode(part),
                        TextDecorations = isLink ? TextDecorations.Underline : TextDecorations.None
                    });
                }
            }

            return formattedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
