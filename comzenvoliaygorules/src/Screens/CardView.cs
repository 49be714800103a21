/*
 * Scrollable detail panel that turns one Card into a vertical stack of labels: name, name line,
 * type line, optional pendulum lines, card text, number, restriction status, a not-usable notice,
 * then rulings and YCS rulings. SetupForm builds every label anew and replaces Content, so SetCard
 * can switch cards on an existing view, as the tablet master-detail screen does. Global Shared
 * flags decide whether rulings appear, whether extra rulings are appended and whether YCS rulings
 * are included.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Screens
{
    public class CardView : ScrollView
    {
        private Card mSourceCard;

        private Page mParent;

        /// <summary>
        /// With no card, SetupForm returns before it sets Content, so the panel stays empty until
        /// SetCard gives it a card.
        /// </summary>
        public CardView(Page parent)
        {
            mParent = parent;

            SetupForm();
        }

        public CardView(Page parent, Card sourceCard)
        {
            mParent = parent;
            mSourceCard = sourceCard;

            SetupForm();
        }

        /// <summary>
        /// Rebuilds the whole panel for the new card; passing null leaves the content already shown
        /// in place, because SetupForm returns early.
        /// </summary>
        public void SetCard(Card sourceCard)
        {
            mSourceCard = sourceCard;
            SetupForm();
        }

        private void SetupForm()
        {
            Label name = new Label()
            {
                FontSize = 18,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Label cardName = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#ff84BFFA")
            };
            Label cardType = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#ff84BFFA")
            };
            Label pendulumScale = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#CC8B00")
            };
            Label pendulumText = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#CC8B00")
            };
            Label carddesc = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#ff00cc00")
            };
            Label cardnum = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black
            };
            Label restriction = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Label notusable = new Label()
            {
                FontSize = 18,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = "(One or more printings of this card cannot be used in a Duel.)",
                TextColor = Color.FromHex("#C70000")
            };
            // Rulings can be split into several labels, so they are collected here and added after
            // the fixed labels.
            var rulings = new List<Label>();
            var ycsRulings = new List<Label>();

            // The labels above are built before this check but dropped when there is no card,
            // leaving Content unchanged.
            if (mSourceCard == null)
                return;

            name.Text = mSourceCard.SortName;
            cardType.Text = mSourceCard.CardName;
            // Spells and traps have no level, attribute or stats, so they get the bare name and
            // the type with the icon in brackets. For example, type "Trap" with icon "X" gives
            // "Trap (X)", and a blank icon gives just "Trap". Other cards show "name, level,
            // attribute" and "type, atk/def".
            if (mSourceCard.CardType.Equals("Spell", StringComparison.OrdinalIgnoreCase) || mSourceCard.CardType.Equals("Trap", StringComparison.OrdinalIgnoreCase))
            {
                cardName.Text = mSourceCard.CardName;
                cardType.Text = mSourceCard.CardType + (string.IsNullOrWhiteSpace(mSourceCard.Icon) ? string.Empty : " (" + mSourceCard.Icon + ")");
            }
            else
            {
                cardName.Text = mSourceCard.CardName + ", " + mSourceCard.Level + ", " + mSourceCard.Attribute;
                cardType.Text = mSourceCard.CardType + ", " + mSourceCard.Atk + "/" + mSourceCard.Def;
            }
            // The pendulum labels get text only when the card has a non-blank scale, and that text
            // later decides whether both pendulum labels are added.
            if (!string.IsNullOrWhiteSpace(mSourceCard.PendulumScales))
            {
                pendulumScale.Text = "Pendulum Scale " + mSourceCard.PendulumScales;
                pendulumText.Text = mSourceCard.PendulumText;
            }

            carddesc.Text = mSourceCard.CleanedCardText;
            cardnum.Text = "(" + mSourceCard.CardNumber + ")";

            // Restricted holds the allowed count: 0 shows Forbidden, 1 Limited and 2 Semi-Limited,
            // while null and any other value, such as 3, show Unrestricted.
            if (mSourceCard.Restricted != null)
            {
                long limit = (long)mSourceCard.Restricted;
                switch (limit)
                {
                    case 0:
                        restriction.Text = "(This card is Forbidden)";
                        restriction.TextColor = Color.Red;
                        break;
                    case 1:
                        restriction.Text = "(This card is Limited)";
                        restriction.TextColor = Color.FromHex("#FAAF00");
                        break;
                    case 2:
                        restriction.Text = "(This card is Semi-Limited)";
                        restriction.TextColor = Color.Blue;
                        break;
                    default:
                        restriction.Text = "(This card is Unrestricted)";
                        restriction.TextColor = Color.Green;
                        break;
                }
            }
            else
            {
                restriction.Text = "(This card is Unrestricted)";
                restriction.TextColor = Color.Green;
            }

            // In worlds mode no ruling labels are made, so both lists stay empty and only the card
            // details are shown.
            if (!Shared.WorldsMode)
            {
                string localRulings;
                if (!Shared.ExtraRulings) localRulings = mSourceCard.CleanedCardRulings;
                else localRulings = mSourceCard.CleanedCardRulings + Shared.Cards.GetExtraRulings(mSourceCard, false);
                // Long rulings are cut into chunks of at most 3000 characters at the last blank
                // line within the first 3000. For example, 4500 characters whose last "\n\n" in
                // that range is at index 2800 give a chunk of characters 0 to 2800, trimmed. The
                // trimmed rest of about 1700 characters ends the loop and becomes the final label.
                while (localRulings.Length > 3000)
                {
                    string tempLabel = localRulings.Substring(0, 3000).Substring(0, localRulings.Substring(0, 3000).LastIndexOf("\n\n", StringComparison.Ordinal) + 1).Trim();
                    // If there is no blank line in the first 3000 characters, the cut length is 0
                    // and the chunk is empty, so the loop stops and all remaining text goes into
                    // the final label.
                    if (string.IsNullOrWhiteSpace(tempLabel))
                        break;
                    Label label = new Label()
                    {
                        FontSize = 18,
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = Color.FromHex("#466900"),
                        Text = tempLabel
                    };
                    rulings.Add(label);
                    localRulings = localRulings.Substring(tempLabel.Length).Trim();
                }
                // The final label is always added, even when the remaining text is empty, so
                // outside worlds mode the rulings list holds at least one label.
                Label last = new Label()
                {
                    FontSize = 18,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.FromHex("#466900"),
                    Text = localRulings
                };
                rulings.Add(last);

                // Starts empty, so users who fail the YCS check get one empty YCS label and no YCS
                // text.
                var localYcsUpdates = string.Empty;

                if (Shared.IsValidYcsUpdatesUser) {
                    if (!Shared.ExtraRulings) localYcsUpdates = mSourceCard.CleanedYcsRulings;
                    else localYcsUpdates = mSourceCard.CleanedYcsRulings + Shared.Cards.GetExtraRulings(mSourceCard, true);
                }

                // Uses the same blank-line chunking as the rulings above, with its own colour.
                while (localYcsUpdates.Length > 3000)
                {
                    var tempLabel = localYcsUpdates.Substring(0, 3000).Substring(0, localYcsUpdates.Substring(0, 3000).LastIndexOf("\n\n", StringComparison.Ordinal) + 1).Trim();
                    if (string.IsNullOrWhiteSpace(tempLabel))
                        break;
                    Label label = new Label()
                    {
                        FontSize = 18,
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = Color.FromHex("#7902A1"),
                        Text = tempLabel
                    };
                    ycsRulings.Add(label);
                    localYcsUpdates = localYcsUpdates.Substring(tempLabel.Length).Trim();
                }
                last = new Label()
                {
                    FontSize = 18,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.FromHex("#7902A1"),
                    Text = localYcsUpdates
                };
                ycsRulings.Add(last);
            }

            StackLayout container = new StackLayout();
            container.Orientation = StackOrientation.Vertical;
            container.Children.Add(name);
            container.Children.Add(cardName);
            container.Children.Add(cardType);
            if (!string.IsNullOrWhiteSpace(pendulumScale.Text))
            {
                container.Children.Add(pendulumScale);
                container.Children.Add(pendulumText);
            }
            container.Children.Add(carddesc);
            container.Children.Add(cardnum);
            container.Children.Add(restriction);
            // A null CanBeUsed shows no notice; only an explicit false adds the warning.
            if (mSourceCard.CanBeUsed != null && !(bool)mSourceCard.CanBeUsed)
                container.Children.Add(notusable);
            if (rulings.Count > 0)
            {
                foreach (Label tempLabel in rulings)
                {
                    container.Children.Add(tempLabel);
                }
            }
            if (ycsRulings.Count > 0)
            {
                foreach (Label tempLabel in ycsRulings)
                {
                    container.Children.Add(tempLabel);
                }
            }

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            Content = container;
        }
    }
}
