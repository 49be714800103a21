/*
 * Page that wraps a CardView for one card and is pushed when a card is tapped in the phone list;
 * the card stays fixed for the page's lifetime.
 */
using Xamarin.Forms;
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Screens
{
    public class CardScreen : ContentPageBase
    {
        private readonly Card mSourceCard;

        public CardScreen(Card sourceCard)
        {
            mSourceCard = sourceCard;
            SetupForm();
        }

        private void SetupForm()
        {
            Content = new CardView(this, mSourceCard);

            BackgroundColor = Color.White;
            Title = Shared.AppTitle;
            Padding = new Thickness(10);
        }

    }
}
