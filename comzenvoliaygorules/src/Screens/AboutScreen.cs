/*
 * Builds a static, scrollable About page: a bold centred title, then paragraph labels for the
 * version, purpose, acknowledgements and contact text, all stacked vertically inside a ScrollView.
 * GetParagraphLabel gives every paragraph the same 18-point black word-wrapped style, so only the
 * title is styled on its own. The constructor does all the work, and nothing on the page changes
 * after it is built.
 */
using System;
using Xamarin.Forms;


namespace com.zenvolia.ygorules.Screens
{
    public class AboutScreen : ContentPageBase
    {
        public AboutScreen()
        {
            // The title puts "About " before the shared app title; word wrap lets a long title
            // break over lines instead of being cut off.
            var title = new Label
            {
                Text = "About " + Shared.AppTitle,
                FontAttributes = FontAttributes.Bold,
                FontSize = 28,
                TextColor = Color.Blue,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.Center
            };

            var version = GetParagraphLabel("Version: " + Shared.AppVersion);

            var about = GetParagraphLabel("This application is meant to be a resource to players and judges who would like a mobile way to look up card information and rulings.");

            var thanks = GetParagraphLabel("Thanks go to Alex Morgan and Sam R for their work creating the card database.  Thanks also to the judges who helped beta test the software.");

            var bugReport = GetParagraphLabel("If you find a bug in the app, please send an email to bug@rulesapp.example.  Include as much information as possible.");

            var featureRequest = GetParagraphLabel("If you would like to suggest a feature, please send an email to feature@rulesapp.example.");
            
            var content = new StackLayout
            {
                Padding = new Thickness(10),

                Children =
                {
                    title,
                    version,
                    about,
                    thanks,
                    bugReport,
                    featureRequest
                }
            };

            // The ScrollView lets the stacked paragraphs scroll when they are taller than the
            // screen, as on small phones.
            var infoArea = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = content
            };

            Content = infoArea;

            Title = "About";

            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Shared factory for body text, so all paragraphs keep one font size, colour and wrapping
        /// mode.
        /// </summary>
        Label GetParagraphLabel(string text)
        {
            return new Label()
            {
                Text = text,
                FontSize = 18,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
        }
    }
}
