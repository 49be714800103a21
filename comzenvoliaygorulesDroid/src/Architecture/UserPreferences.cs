using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using com.zenvolia.ygorules.Dependencies;

namespace com.zenvolia.ygorules.Droid.Architecture
{
	/// <summary>
	/// 	Class to manage preferences that get stored locally across computers
	/// </summary>
	public class UserPreferences : Java.Lang.Object, IUserPreferences
    {
		/// <summary>
		/// 	Gets the value of a preference setting
		/// </summary>
		/// <param name="name">
		/// 	Name of the preference to get
		/// </param>
		/// <returns>
		/// 	Value of the preference
		/// </returns>
        public Object GetUserPreference(String name)
        {
            // All returns a snapshot of every stored entry; a missing name gives null rather than
            // an exception, so callers must handle null.
            IDictionary<String, Object> preferences = Application.Context.GetSharedPreferences("YGORULES", FileCreationMode.Append).All;
            return preferences.ContainsKey(name) ? preferences[name] : null;
        }

		/// <summary>
		/// 	Gets the value of a preference setting (boolean version)
		/// </summary>
		/// <param name="name">
		/// 	Name of the preference to get
		/// </param>
		/// <returns>
		/// 	Value of the preference
		/// </returns>
        public Boolean GetUserPreferenceBool(String name)
        {
            // A preference that was never stored reads as true, so boolean settings default to on.
            return GetUserPreferenceBool(name, true);
        }

		/// <summary>
		/// 	Gets the value of a preference setting (boolean version)
		/// </summary>
		/// <param name="name">
		/// 	Name of the preference to get
		/// </param>
		/// <param name="defaultValue">
		/// 	If the preference isn't found, this is the value that's returned
		/// </param>
		/// <returns>
		/// 	Value of the preference
		/// </returns>
		public Boolean GetUserPreferenceBool(String name, Boolean defaultValue)
        {
            // Every method opens the same "YGORULES" file; a different name here would read a
            // separate, empty store.
            return Application.Context.GetSharedPreferences("YGORULES", FileCreationMode.Append).GetBoolean(name, defaultValue);
        }

		/// <summary>
		/// 	Gets the value of a preference setting (string version)
		/// </summary>
		/// <param name="name">
		/// 	Name of the preference to get
		/// </param>
		/// <returns>
		/// 	Value of the preference
		/// </returns>
        public String GetUserPreferenceString(String name)
        {
            // A missing string preference reads as an empty string, never null.
            return Application.Context.GetSharedPreferences("YGORULES", FileCreationMode.Append).GetString(name, String.Empty);
        }

		/// <summary>
		/// 	Sets the value of a preference setting (boolean version)
		/// </summary>
		/// <param name="name">
		/// 	Name of the preference to set
		/// </param>
		/// <param name="value">
		/// 	Value of the preference
		/// </param>
		public void UpdateUserPreference(String name, Boolean value)
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("YGORULES", FileCreationMode.Append).Edit();
            editor.PutBoolean(name, value);
            // Commit writes synchronously and blocks until the value is on disk, so a read
            // straight after sees the new value.
            editor.Commit();
        }

		/// <summary>
		/// 	Sets the value of a preference setting (string version)
		/// </summary>
		/// <param name="name">
		/// 	Name of the preference to set
		/// </param>
		/// <param name="value">
		/// 	Value of the preference
		/// </param>
        public void UpdateUserPreference(String name, String value)
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("YGORULES", FileCreationMode.Append).Edit();
            editor.PutString(name, value);
            // Same synchronous write as the boolean overload.
            editor.Commit();
        }
    }
}
