#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("com.zenvolia.ygorules.Droid.Resource", IsApplication=true)]

namespace com.zenvolia.ygorules.Droid
{
	
	
	/// <summary>
	///  Auto-generated class representing the application's resources
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues()
		{
			global::ModernHttpClient.Resource.String.library_name = global::com.zenvolia.ygorules.Droid.Resource.String.library_name;
		}
		
		public class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int cancel = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int Icon = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int loading = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int search = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int yugioh_icon_trans = 2130837508;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public class Id
		{
			
			// aapt resource value: 0x7f060002
			public const int AboutLabel = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int VersionLabel = 2131099651;
			
			// aapt resource value: 0x7f06001c
			public const int about = 2131099676;
			
			// aapt resource value: 0x7f060042
			public const int btnDone = 2131099714;
			
			// aapt resource value: 0x7f06003e
			public const int btnGetUpdates = 2131099710;
			
			// aapt resource value: 0x7f060019
			public const int btnSearch = 2131099673;
			
			// aapt resource value: 0x7f060004
			public const int btnViewCard = 2131099652;
			
			// aapt resource value: 0x7f060030
			public const int chkDownloadImages = 2131099696;
			
			// aapt resource value: 0x7f060032
			public const int download_images_description = 2131099698;
			
			// aapt resource value: 0x7f060031
			public const int download_images_row2 = 2131099697;
			
			// aapt resource value: 0x7f06002f
			public const int download_images_title = 2131099695;
			
			// aapt resource value: 0x7f06002b
			public const int chkExtraRulings = 2131099691;
			
			// aapt resource value: 0x7f06002d
			public const int extra_rulings_description = 2131099693;
			
			// aapt resource value: 0x7f06002c
			public const int extra_rulings_row2 = 2131099692;
			
			// aapt resource value: 0x7f06002a
			public const int extra_rulings_title = 2131099690;
			
			// aapt resource value: 0x7f060016
			public const int frgCard = 2131099670;
			
			// aapt resource value: 0x7f060015
			public const int frgList = 2131099669;
			
			// aapt resource value: 0x7f060012
			public const int imgCard = 2131099666;
			
			// aapt resource value: 0x7f060035
			public const int chkKeepImages = 2131099701;
			
			// aapt resource value: 0x7f060037
			public const int keep_images_description = 2131099703;
			
			// aapt resource value: 0x7f060036
			public const int keep_images_row2 = 2131099702;
			
			// aapt resource value: 0x7f060034
			public const int keep_images_title = 2131099700;
			
			// aapt resource value: 0x7f06000d
			public const int lblCannotBeUsed = 2131099661;
			
			// aapt resource value: 0x7f060006
			public const int lblCardName = 2131099654;
			
			// aapt resource value: 0x7f06000b
			public const int lblCardNum = 2131099659;
			
			// aapt resource value: 0x7f06000e
			public const int lblCardRulings = 2131099662;
			
			// aapt resource value: 0x7f06000a
			public const int lblCardText = 2131099658;
			
			// aapt resource value: 0x7f060007
			public const int lblCardType = 2131099655;
			
			// aapt resource value: 0x7f060014
			public const int lblId = 2131099668;
			
			// aapt resource value: 0x7f060008
			public const int lblPendulumScales = 2131099656;
			
			// aapt resource value: 0x7f060009
			public const int lblPendulumText = 2131099657;
			
			// aapt resource value: 0x7f06000c
			public const int lblRestricted = 2131099660;
			
			// aapt resource value: 0x7f060005
			public const int lblSortName = 2131099653;
			
			// aapt resource value: 0x7f060041
			public const int lblStatus = 2131099713;
			
			// aapt resource value: 0x7f06000f
			public const int lblYcsRulings = 2131099663;
			
			// aapt resource value: 0x7f060010
			public const int linearLayout1 = 2131099664;
			
			// aapt resource value: 0x7f060026
			public const int chkPartialSearch = 2131099686;
			
			// aapt resource value: 0x7f060028
			public const int partial_search_description = 2131099688;
			
			// aapt resource value: 0x7f060027
			public const int partial_search_row2 = 2131099687;
			
			// aapt resource value: 0x7f060025
			public const int partial_search_title = 2131099685;
			
			// aapt resource value: 0x7f06001a
			public const int rowResults = 2131099674;
			
			// aapt resource value: 0x7f060017
			public const int rowSearch = 2131099671;
			
			// aapt resource value: 0x7f06002e
			public const int row_download_images = 2131099694;
			
			// aapt resource value: 0x7f060029
			public const int row_extra_rulings = 2131099689;
			
			// aapt resource value: 0x7f060033
			public const int row_keep_images = 2131099699;
			
			// aapt resource value: 0x7f060024
			public const int row_partial_search = 2131099684;
			
			// aapt resource value: 0x7f06001f
			public const int row_worlds_mode = 2131099679;
			
			// aapt resource value: 0x7f06001d
			public const int scroll_settings = 2131099677;
			
			// aapt resource value: 0x7f06001b
			public const int settings = 2131099675;
			
			// aapt resource value: 0x7f06001e
			public const int settings_layout = 2131099678;
			
			// aapt resource value: 0x7f060001
			public const int tblLayout = 2131099649;
			
			// aapt resource value: 0x7f060011
			public const int textView1 = 2131099665;
			
			// aapt resource value: 0x7f060040
			public const int txtPassword = 2131099712;
			
			// aapt resource value: 0x7f060018
			public const int txtSearch = 2131099672;
			
			// aapt resource value: 0x7f06003f
			public const int txtUsername = 2131099711;
			
			// aapt resource value: 0x7f06003b
			public const int update_description = 2131099707;
			
			// aapt resource value: 0x7f06003d
			public const int update_layout = 2131099709;
			
			// aapt resource value: 0x7f060038
			public const int update_row1 = 2131099704;
			
			// aapt resource value: 0x7f06003a
			public const int update_row2 = 2131099706;
			
			// aapt resource value: 0x7f06003c
			public const int update_row3 = 2131099708;
			
			// aapt resource value: 0x7f060039
			public const int update_rulings_title = 2131099705;
			
			// aapt resource value: 0x7f060000
			public const int widget27 = 2131099648;
			
			// aapt resource value: 0x7f060013
			public const int widget28 = 2131099667;
			
			// aapt resource value: 0x7f060021
			public const int chkWorldsMode = 2131099681;
			
			// aapt resource value: 0x7f060023
			public const int worlds_mode_details = 2131099683;
			
			// aapt resource value: 0x7f060022
			public const int worlds_mode_layout_row2 = 2131099682;
			
			// aapt resource value: 0x7f060020
			public const int worlds_mode_title = 2131099680;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int AboutActivityView = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int card = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int card_image = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int card_list_item = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int fragment_container = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int main = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int menu = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int Settings = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int update_settings = 2130903048;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class String
		{
			
			// aapt resource value: 0x7f040002
			public const int ApplicationName = 2130968578;
			
			// aapt resource value: 0x7f040001
			public const int Hello = 2130968577;
			
			// aapt resource value: 0x7f040000
			public const int library_name = 2130968576;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Style
		{
			
			// aapt resource value: 0x7f050000
			public const int Theme_Splash = 2131034112;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
