/*
 * Puts a search box above a card list in a two-row grid. A search calls Filter on the shared
 * Shared.Cards list with the current text and the PartialSearch setting, then points the ListView
 * at the refreshed FilteredCards. On phones a tapped card opens a CardScreen. On tablets tapping
 * is not hooked here, and the owner watches the public Results list instead.
 */
using System;
using Xamarin.Forms;
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Screens
{
    public class CardListView : Grid
    {
        private SearchControl mSearchBar;

        private Page mParent;

        public ListView Results;

        /// <summary>
        /// fromTablet decides whether this view navigates on tap by itself (false) or leaves
        /// selection handling to its owner (true).
        /// </summary>
        public CardListView(Page parent, bool fromTablet)
        {
            mParent = parent;

            mSearchBar = new SearchControl();
            mSearchBar.OnSearch += mSearchBar_OnSearch;
            // Set so the control can raise OnSearch as the text changes, not only on a search
            // button.
            mSearchBar.SearchOnTextChange = true;
            mSearchBar.SearchBarTextColor = Color.Black;
            mSearchBar.SearchBarBackgroundColor = Color.White;
            mSearchBar.SearchBarPlaceholder = "Card Name";

            Results = new ListView();
            DataTemplate sourceTemplate = new DataTemplate(typeof(CardListCell));
            if (!fromTablet)
                Results.ItemTapped += mResults_ItemTapped;
            Results.ItemTemplate = sourceTemplate;
            // Starts bound to whatever FilteredCards holds now, so a filter applied earlier to the
            // shared list carries over to a new view.
            Results.ItemsSource = Shared.Cards.FilteredCards;
            Results.HasUnevenRows = true;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Row 0 is sized to the search bar and row 1 takes all remaining height for the list;
            // one star column fills the width.
            RowDefinitionCollection rows = new RowDefinitionCollection();
            rows.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            rows.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions = rows;
            ColumnDefinitionCollection columns = new ColumnDefinitionCollection();
            columns.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions = columns;

            Children.Add(mSearchBar, 0, 0);
            Children.Add(Results, 0, 1);
        }

        private void  mSearchBar_OnSearch(object sender, SearchEventArgs e)
        {
            try
            {
                // Filter changes the shared list state, so every view that reads
                // Shared.Cards.FilteredCards sees the same result; ItemsSource is set again so
                // this list shows it.
                Shared.Cards.Filter(e.SearchText, Shared.PartialSearch);
                Results.ItemsSource = Shared.Cards.FilteredCards;
            }
            catch (Exception ex)
            {
            }
        }

        private void mResults_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var card = (Card)e.Item;
                // Clearing the selection removes the highlight and lets the same row be tapped
                // again to reopen it.
                Results.SelectedItem = null;

                // The push is not awaited, so the handler returns as soon as navigation starts.
                Navigation.PushAsync(new CardScreen(card));
            }
            catch (Exception ex)
            {
            }
        }

        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception ex)
            {
            }
        }

        private void Search()
        {
            Shared.Cards.Filter(mSearchBar.SearchText, Shared.PartialSearch);
            Results.ItemsSource = Shared.Cards.FilteredCards;
        }
    }
}
