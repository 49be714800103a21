/*
 * Builds the settings page and ties each control to a Shared property that persists through user
 * preferences, so every change is saved at once with no save step. Each switch starts from its
 * Shared value and reports back through one Toggled handler that finds the property by comparing
 * the sender with each field; the username and password entries do the same through one
 * TextChanged handler. Get Updates awaits Shared.Cards.LoadAppData with the stored credentials and
 * a completion callback, dimming the page meanwhile and showing any exception in an alert.
 * Controls sit on a two-column grid inside a scroll view.
 */
using System;
using com.zenvolia.ygorules.Data;
using Xamarin.Forms;

namespace com.zenvolia.ygorules.Screens
{
    public class SettingsScreen : ContentPageBase
    {
        /// <summary>
        /// The switch shown as Hide Rulings reads and writes Shared.WorldsMode, stored under the
        /// worlds_mode key, so that is the name to search for.
        /// </summary>
        private readonly Switch mChkHideRulings;
        private readonly Switch mChkPartialSearch;
        private readonly Switch mChkAdditionalRulings;
        private readonly Switch mChkDownloadImages;
        private readonly Switch mChkKeepImages;
        /// <summary>
        /// Kept as fields so txt_TextChanged and chk_Toggled can tell which control raised the
        /// event by comparing references.
        /// </summary>
        private readonly Entry mTxtUsername;
        private readonly Entry mTxtPassword;
       
        public SettingsScreen()
        {
            var lblWorlds = GetTitleLabel("Hide Rulings");
            var lblWorldsDetail = GetTextLabel("Do not show card rulings when a card is selected.");
            // Setting IsToggled in the initializer, before chk_Toggled is attached on the next
            // line, keeps the initial state from being written straight back to preferences.
            mChkHideRulings = new Switch {IsToggled = Shared.WorldsMode};
            mChkHideRulings.Toggled += chk_Toggled;

            var lblSearch = GetTitleLabel("Partial Search");
            var lblSearchDetail = GetTextLabel("Return results that include the search term anywhere in the card name.  The default is to only include card names that start with the search term.");
            mChkPartialSearch = new Switch {IsToggled = Shared.PartialSearch};
            mChkPartialSearch.Toggled += chk_Toggled;

            var lblAdditionalRulings = GetTitleLabel("Additional Rulings");
            var lblAdditionalRulingsDetail = GetTextLabel("Return rulings from other cards that mention the selected card.  Disable this if individual card information takes too long to load.");
            mChkAdditionalRulings = new Switch {IsToggled = Shared.ExtraRulings};
            mChkAdditionalRulings.Toggled += chk_Toggled;

            // Shared.DownloadImages defaults to true when the preference was never saved, while
            // Shared.KeepImages below defaults to false.
            mChkDownloadImages = new Switch {IsToggled = Shared.DownloadImages};
            mChkDownloadImages.Toggled += chk_Toggled;

            mChkKeepImages = new Switch {IsToggled = Shared.KeepImages};
            mChkKeepImages.Toggled += chk_Toggled;

            var lblUpdate = GetTitleLabel("Check for Updates");
            var lblUpdateDetail = GetTextLabel("Press the Get Updates button to download and apply updates, if any are available.  This requires you to be connected to the internet.");
            var btnGetUpdates = new Button
            {
                Text = "Get Updates",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            btnGetUpdates.Clicked += btnGetUpdates_Clicked;

            var lblAdditionalUpdate = GetTitleLabel("Additional Update Options");
            var lblAdditionalUpdateDetail = GetTextLabel("");
            var lblUsername = GetTextLabel("Username");
            // Shows the saved username; the handler is attached after the initial text is set, so
            // loading it does not trigger a save.
            mTxtUsername = new Entry { Text = Shared.UpdatesUsername,BackgroundColor = Color.FromHex("#F2F2F2"),TextColor = Color.Black};
            mTxtUsername.TextChanged += txt_TextChanged;

            var lblPassword = GetTextLabel("Password");
            // IsPassword only masks what is shown; txt_TextChanged still saves the text as entered
            // into Shared.UpdatesPassword.
            mTxtPassword = new Entry { Text = Shared.UpdatesPassword,IsPassword = true,BackgroundColor = Color.FromHex("#F2F2F2"),TextColor = Color.Black};
            mTxtPassword.TextChanged += txt_TextChanged;

            // Every row is auto-sized to its content; column 0 takes all remaining width for
            // labels and column 1 is only as wide as a switch needs.
            var layout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //worlds title
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //worlds detail,checkbox
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //search title
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //search detail,checkbox
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //additional rulings title
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //additional rulings detail,checkbox
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //update title
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //update detail
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //update button
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //additional update options title
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //additional update options detail
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //username label
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //username box
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //password label
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}, //password box
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength (1, GridUnitType.Auto)}
                }
            };
            // Add(view, left, right, top, bottom) spans columns 0 up to 2, meaning both columns,
            // in row 0; Add(view, column, row) next puts the detail in column 0 and its switch in
            // column 1 of row 1.
            layout.Children.Add(lblWorlds, 0, 2, 0, 1);
            layout.Children.Add(lblWorldsDetail, 0, 1);
            layout.Children.Add(mChkHideRulings, 1, 1);
            layout.Children.Add(lblSearch, 0, 2, 2, 3);
            layout.Children.Add(lblSearchDetail, 0, 3);
            layout.Children.Add(mChkPartialSearch, 1, 3);
            layout.Children.Add(lblAdditionalRulings, 0, 2, 4, 5);
            layout.Children.Add(lblAdditionalRulingsDetail, 0, 5);
            layout.Children.Add(mChkAdditionalRulings, 1, 5);
            layout.Children.Add(lblUpdate, 0, 2, 6, 7);
            layout.Children.Add(lblUpdateDetail, 0, 7);
            layout.Children.Add(btnGetUpdates, 0, 2, 8, 9);
            layout.Children.Add(lblAdditionalUpdate, 0, 2, 9, 10);
            layout.Children.Add(lblAdditionalUpdateDetail, 0, 2, 10, 11);
            layout.Children.Add(lblUsername, 0, 2, 11, 12);
            layout.Children.Add(mTxtUsername, 0, 2, 12, 13);
            layout.Children.Add(lblPassword, 0, 2, 13, 14);
            layout.Children.Add(mTxtPassword, 0, 2, 14, 15);


            // Wrapping the grid lets its fifteen filled rows scroll when they exceed the screen
            // height.
            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                Content = layout
            };

            BackgroundColor = Color.White;
            Title = "Settings";
            // Content is the scroll view from here on, so the opacity and background changes in
            // btnGetUpdates_Clicked apply to it and everything inside.
            Content = scrollView;
        }
            
        /// <summary>
        /// An async void handler has no caller to receive its exceptions, so this try/catch turns a
        /// failed load into an alert.
        /// </summary>
        private async void btnGetUpdates_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Dims the page while the load runs; an exception restores it in the catch below
                // and is shown to the user.
                Content.BackgroundColor = Color.Black;
                Content.Opacity = 0.5;
                
                // Credentials are read from Shared at click time, so the latest typed values are
                // sent, and IsValidYcsUpdatesUser is computed from those same values;
                // GetDataComplete is handed to LoadAppData as a callback.
                await Shared.Cards.LoadAppData(GetDataComplete, Shared.UpdatesUsername, Shared.UpdatesPassword, Shared.IsValidYcsUpdatesUser);


                // Reached only when LoadAppData returns without throwing.
                Content.BackgroundColor = Color.White;
                Content.Opacity = 1;
            }
            catch (Exception ex)
            {
                Content.BackgroundColor = Color.White;
                Content.Opacity = 1;
                // Shows only the exception message; awaiting it keeps the handler running until
                // the user dismisses the alert.
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Completion callback given to LoadAppData; it restores only the opacity, not the
        /// background colour, and discards any exception it meets.
        /// </summary>
        private void GetDataComplete()
        {
            try
            {
                Content.Opacity = 1;
            }
            catch (Exception) {}
        }
        /// <summary>
        /// One handler for both entries: each keystroke saves the entry's full current text to
        /// Shared; a sender matching neither field changes nothing, and exceptions are discarded.
        /// </summary>
        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (sender == mTxtUsername)
                {
                    Shared.UpdatesUsername = mTxtUsername.Text;
                }
                else if (sender == mTxtPassword)
                {
                    Shared.UpdatesPassword = mTxtPassword.Text;
                }
            }
            catch (Exception) {}
        }
        /// <summary>
        /// One handler for all five switches: the sender is matched against each field in turn and
        /// its IsToggled written to the matching Shared property; an unmatched sender does nothing.
        /// </summary>
        private void chk_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (sender == mChkHideRulings)
                {
                    Shared.WorldsMode = mChkHideRulings.IsToggled;
                }
                else if (sender == mChkPartialSearch)
                {
                    Shared.PartialSearch = mChkPartialSearch.IsToggled;
                }
                else if (sender == mChkAdditionalRulings)
                {
                    Shared.ExtraRulings = mChkAdditionalRulings.IsToggled;
                }
                else if (sender == mChkDownloadImages)
                {
                    Shared.DownloadImages = mChkDownloadImages.IsToggled;
                }
                else if (sender == mChkKeepImages)
                {
                    Shared.KeepImages = mChkKeepImages.IsToggled;
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Tail truncation cuts a long title to one line; the detail text below wraps instead.
        /// </summary>
        private Label GetTitleLabel(string text)
        {
           return  new Label { Text = text, FontSize = 20,TextColor = Color.FromHex("#000FDE"),
                LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.StartAndExpand };
        }

        /// <summary>
        /// Body text for descriptions: smaller, black and word-wrapped so long explanations run
        /// onto several lines instead of being cut.
        /// </summary>
        private Label GetTextLabel(string text)
        {
            return new Label { Text = text, FontSize = 14, TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.StartAndExpand };
        }
    }
}
