/*
 * List row template that shows one card's SortName in a padded, word-wrapped black label;
 * CardListView creates it through a DataTemplate, so each row binds to one item of the list's
 * ItemsSource.
 */
using Xamarin.Forms;

namespace com.zenvolia.ygorules.Screens
{
    public class CardListCell : ViewCell
    {
        public CardListCell()
        {
            Label label = new Label();
            // The binding is by property name, so the label reads SortName from whatever item the
            // row is bound to.
            label.SetBinding(Label.TextProperty, "SortName");
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            label.TextColor = Color.Black;
            label.FontSize = 18;
            label.LineBreakMode = LineBreakMode.WordWrap;

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { label }
            };
            View = layout;
        }
    }

}
