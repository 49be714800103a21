/*
 * Shows a splash page with a background image above a status label, then runs app setup off the UI
 * thread when the page appears. Setup creates the database through a platform dependency, fills
 * its defaults and loads app data into a card list stored in Shared.Cards. Progress messages from
 * that list go to the label, and its errors show as alerts, both on the main thread. Only if setup
 * finishes without throwing is a navigation page around the menu handed to the constructor's
 * callback; otherwise the screen stays.
 */
using System;
using System.Threading.Tasks;
using System.IO;

using Xamarin.Forms;

using com.zenvolia.ygorules.Dependencies;
using com.zenvolia.ygorules.Screens;
using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Screens
{
    public class LoadingScreen : ContentPageBase
    {
        public delegate void LoadingCompleteCallback(Page newPage);
        private LoadingCompleteCallback mCompleteCallback;

        /// <summary>
        /// Sits in the bottom grid row; each progress update replaces its text.
        /// </summary>
        private Label mLoadingText;

        public LoadingScreen(LoadingCompleteCallback callback)
        {
            this.mCompleteCallback = callback;

            // Create a background image
            Image background = new Image()
            {
                Source = Device.OnPlatform<ImageSource>
                (
                    ImageSource.FromFile("Default.png"),
                    ImageSource.FromResource("com.zenvolia.ygorules.Resources.loading.png"),
                    ImageSource.FromFile("")
                ),
                Aspect = Aspect.Fill
            };

            // Add a Loading Text view
            this.mLoadingText = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };

            // Create a Grid view.
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            // Row 0 is star-sized, so the image takes all the height the auto-sized label row does
            // not.
            grid.Children.Add(background, 0, 0);
            grid.Children.Add(this.mLoadingText, 0, 1);

            // Add the Grid view to the Page.
            this.Content = grid;

            this.Title = "Loading";
            this.BackgroundColor = Color.Black;

            // Setup runs from Appearing rather than the constructor, and runs again on each
            // Appearing event.
            this.Appearing += LoadingScreen_Appearing;
        }

        async void LoadingScreen_Appearing(object sender, EventArgs e)
        {
            try
            {
                // A failed setup in AppLaunch is shown there and rethrown, so the menu does not
                // open without a database.
                await Task.Run(() => this.AppLaunch());

                Page newPage = new NavigationPage(new MenuPage());
                this.mCompleteCallback(newPage);
            }
            catch(Exception) {}
        }

        async Task AppLaunch()
        {
            try
            {
                // Setup database
                ICreateDatabase dependency = DependencyService.Get<ICreateDatabase>();
                dependency.Create();

                Database database = new Database(dependency);
                database.MakeDefaultDatabase();

                // Setup for updates

                CardList results = new CardList();
                // The handlers are attached before LoadAppData, so progress and errors from the
                // first load are reported.
                results.OnError += this.results_OnError;
                results.ProgressUpdate += this.results_ProgressUpdate;
                // Shared.Cards is assigned before loading, so other code can reach the list while
                // it is still being filled.
                Shared.Cards = results;

                await results.LoadAppData(this.GetDataCallback, Shared.UpdatesUsername, Shared.UpdatesPassword, Shared.IsValidYcsUpdatesUser);
            }
            catch(Exception ex)
            {
                this.results_OnError(this, new Data.ErrorEventArgs(ex));
                throw;
            }
        }

        void results_ProgressUpdate(object source, ProgressUpdateEventArgs e)
        {
            // Progress can be raised from the background task, so the label is only touched on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (this.mLoadingText != null)
                        {
                            this.mLoadingText.Text = e.ProgressUpdate;
                        }
                    }
                    catch(Exception) {}
                }
            );
        }

        void results_OnError(object source, Data.ErrorEventArgs e)
        {
            // Errors are shown on the main thread over whichever page is current, since the
            // Settings screen's updates report through this card list too.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Error", e.Error.Message, "OK"));
        }

        /// <summary>
        /// Empty; it is passed to LoadAppData as the data callback and does nothing when called.
        /// </summary>
        void GetDataCallback() {}
    }
}
