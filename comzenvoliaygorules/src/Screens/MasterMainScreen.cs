/*
 * Side-by-side master-detail page for larger screens, with a CardListView on the left and a
 * CardView on the right in a two-column grid. Selecting a row in the list calls SetCard on the
 * detail view, which rebuilds it in place instead of pushing a new page.
 */
using System;
using Xamarin.Forms;

using com.zenvolia.ygorules.Dependencies;
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Screens
{
    public class MasterMainScreen : ContentPageBase
    {
        public MasterMainScreen()
        {
            // Passing true stops the list from pushing a CardScreen on tap, because here a
            // selection updates the detail pane.
            var cardListing = new CardListView(this, true);
            var cardView = new CardView(this);

            // The columns split the width 2:3; for example, a width of 1000 units gives the list
            // 400 and the detail 600.
            var masterDetail = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                }
            };

            masterDetail.Children.Add(cardListing, 0, 0);
            masterDetail.Children.Add(cardView, 1, 0);

            // A null selection reaches SetCard as null, which leaves the last card showing.
            cardListing.Results.ItemSelected += (sender, args) =>
                {
                    try
                    {
                        cardView.SetCard((Card)args.SelectedItem);
                    }
                    catch(Exception ex)
                    {
                    }
                };

            Content = masterDetail;

            Title = "Card Info";

            BackgroundColor = Color.White;
        }
    }
}
