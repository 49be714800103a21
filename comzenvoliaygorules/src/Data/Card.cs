/*
 * Holds one card's record as settable properties and derives display text from it. The Cleaned
 * properties run the raw text through Clean, and GetLastSet takes the last space-separated token
 * of CardNumber.
 */
using System;

namespace com.zenvolia.ygorules.Data
{
    public class Card
    {
        public long Id { get; set; }

        public long KonamiId { get; set; }

        public string CardNumber { get; set; }

        public string SortName { get; set; }

        public string CardName { get; set; }

        public string CardType { get; set; }

        public string Attribute { get; set; }

        public string Level { get; set; }

        public string Icon { get; set; }

        public string Atk { get; set; }

        public string Def { get; set; }

        public string CardText { get; set; }

        public string CardRulings { get; set; }

        public string YcsRulings { get; set; }

        public bool? CanBeUsed { get; set; }

        public long? Restricted { get; set; }

        public string ImageUrl { get; set; }
        public string PendulumText { get; set; }
        public string PendulumScales { get; set; }

        /// <summary>
        /// Null coalescing keeps Clean from calling Replace on null, so a missing value yields an
        /// empty string.
        /// </summary>
        public string CleanedCardRulings => Clean(CardRulings ?? string.Empty);
        public string CleanedYcsRulings => Clean(YcsRulings ?? string.Empty);
        public string CleanedCardText => Clean(CardText ?? string.Empty);

        internal static string Clean(string stringToClean)
        {
            // "<br> " is replaced before "<br>" so that a space after the tag is removed with it:
            // "A<br> B" becomes A, two newlines, B. The "<p>" pair works the same way with one
            // newline.
            return stringToClean.Replace("<br> ", Environment.NewLine + Environment.NewLine)
                              .Replace("<br>", Environment.NewLine + Environment.NewLine)
                              .Replace("<p> ", Environment.NewLine)
                              .Replace("<p>", Environment.NewLine);
        }

        /// <summary>
        /// The result is empty for null or whitespace, the whole number when it has no space, and
        /// otherwise the text after the last space. "AB CD EF" gives "EF", and "AB " gives an empty
        /// string.
        /// </summary>
        public string GetLastSet()
        {
            if (string.IsNullOrWhiteSpace(CardNumber))
            {
                return string.Empty;
            }
            else if (CardNumber.LastIndexOf(" ", StringComparison.Ordinal) < 0)
            {
                return CardNumber;
            }
            else
            {
                return CardNumber.Substring(CardNumber.LastIndexOf(" ", StringComparison.Ordinal) + 1);  
            }
        }
    }
}
