using System;
using Xamarin.Forms;

using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Dependencies;

using Newtonsoft.Json;


using ModernHttpClient;
using System.Net.Http;

namespace com.zenvolia.ygorules.Screens
{
    public class MainScreen : ContentPageBase
    {
	    /// <summary>
		/// Create a new instance the new Main Screen view.
		/// </summary>
        public MainScreen()
	    {
		    // Setup a new card list view.
		    this.Content = new CardListView(this, false);
			
		    // Set application background color.
		    BackgroundColor = Color.White;
			
			// Set Page Title
		    Title = "Card Info";
			
			// Set page padding.
			Padding = 10;
	    }
    }

	/// <summary>
	/// Carries the search text of the entry at the time the search fired; it may be null when the
	/// entry was never filled.
	/// </summary>
	public class SearchEventArgs : EventArgs
	{
		public string SearchText { get; set; }
		
		public SearchEventArgs(string searchText)
		{
			SearchText = searchText;
		}
	}
	
	/// <summary>
	/// Search bar made of a search icon, a text entry and a clear icon in one auto-height row.
	/// </summary>
	public class SearchControl : Grid
	{
		public event OnSearchHandler OnSearch;
		
		/// <summary>
		/// When true, every keystroke raises OnSearch as well as the keyboard's completion and the
		/// icon tap.
		/// </summary>
		public bool SearchOnTextChange { get; set; }
		
		public Color SearchBarTextColor
		{
			get
			{
				return this.txtSearch.TextColor;
			}
			set
			{
				this.txtSearch.TextColor = value;
			}
		}
		
		public Color SearchBarBackgroundColor
		{
			get
			{
				return this.txtSearch.BackgroundColor;
			}
			set
			{
				this.txtSearch.BackgroundColor = value;
			}
		}
		
		public string SearchText
		{
			get
			{
				return this.txtSearch.Text;
			}
			set
			{
				this.txtSearch.Text = value;
			}
		}
		
		public string SearchBarPlaceholder
		{
			get
			{
				return this.txtSearch.Placeholder;
			}
			set
			{
				this.txtSearch.Placeholder = value;
			}
		}
		
		/// <summary>
		/// Walks up the parents until it meets a Page. The loop stops at the root element without
		/// testing it, so a page with no parent of its own gives null.
		/// </summary>
		private Page ParentPage
		{
			get
			{
				Page parentPage = null;
				VisualElement visualElement = this.ParentView;
				while(visualElement != null && parentPage == null && visualElement.ParentView != null )
				{
					if (visualElement is Page)
					{
						parentPage = (Page)visualElement;
					}
					else
					{
						visualElement = visualElement.ParentView;
					}
				}
				
				return parentPage;
			}
		}
		
		// Search text box.
		private Entry txtSearch;

		public SearchControl()
		{
			Image searchIcon = new Image
			{
				Source = Device.OnPlatform<ImageSource>
				(
					ImageSource.FromFile("search.png"),
					ImageSource.FromResource("com.zenvolia.ygorules.Resources.search.png"),
					ImageSource.FromResource("")
				),
				HeightRequest = 35,
				Aspect = Aspect.AspectFit
			};

			searchIcon.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					try
					{
						this.FireSearch( );
					}
					catch(Exception ex)
					{
					}
				})
			});

			txtSearch = new Entry
			{
				TextColor = Color.Black,
				BackgroundColor = Color.White
			};

			txtSearch.TextChanged += txtSearch_TextChanged;
			txtSearch.Completed += txtSearch_Completed;

			// The clear icon; a tap clears the text.
			Image clearIcon = new Image
			{
				Source = Device.OnPlatform<ImageSource>
				(
					ImageSource.FromFile("clear.png"),
					ImageSource.FromResource("com.zenvolia.ygorules.Resources.clear.png"),
					ImageSource.FromResource("")
				),
				HeightRequest = 35,
				Aspect = Aspect.AspectFit
			};

			// Clearing sets the text to empty, which raises TextChanged, so with
			// SearchOnTextChange on, clearing also fires a search with empty text.
			clearIcon.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					try
					{
						// Clear the search text.
						this.txtSearch.Text = String.Empty;
						
						// Set focus to the search text box.
						this.txtSearch.Focus( );
					}
					catch(Exception ex)
					{
					}
				})
			});
			
			// Set location within the grid.
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			
			// Add a row to the grid.
			this.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
			
			// Add a column for the control left side image.
			this.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});

			// Add a container for the centered text box.
			this.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});

			// Add a container for the control right side image.
			this.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});

			// Add the left side image.
			this.Children.Add(searchIcon, 0, 0);
			
			// Add the center text box.
			this.Children.Add(txtSearch, 1, 0);
			
			// Add the right side image.
			this.Children.Add(clearIcon, 2, 0);
		}
		
		void txtSearch_Completed(object sender, System.EventArgs e)
		{
			this.FireSearch();
		}
		
		void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (this.SearchOnTextChange)
				{
					this.FireSearch();
				}
			}
			catch (Exception ex)
			{	
			}
		}
		
		/// <summary>
		/// The single place OnSearch is raised; exceptions thrown by subscribers are caught here
		/// and dropped.
		/// </summary>
		private void FireSearch()
		{
			try
			{
				// No subscribers means the search is ignored.
				if (OnSearch != null)
				{
	                OnSearch(this, new SearchEventArgs(txtSearch.Text));
				}
			}
			catch (Exception ex)
			{
			}
		}
	}
}
