/*
 * Reports whether the device has an active, connected network by asking the system connectivity
 * manager. Any exception along the way is treated as no connection.
 */
using System;

using Android.App;
using Android.Net;

using com.zenvolia.ygorules.Dependencies;

namespace com.zenvolia.ygorules.Droid.Architecture
{
	public class ConnectivityService : Java.Lang.Object, IConnectivityService
	{
		public bool IsConnected
		{
			get
			{
				try
				{
					var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService (Android.Content.Context.ConnectivityService);
					var activeConnection = connectivityManager.ActiveNetworkInfo;
					return activeConnection != null && activeConnection.IsConnected;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}
}
