/*
 * Saves named preferences as bool or string values and reads them back untyped, as bool with an
 * optional default, or as string.
 */
namespace com.zenvolia.ygorules.Dependencies
{
    public interface IUserPreferences
    {

        void UpdateUserPreference(string name, bool value);
        void UpdateUserPreference(string name, string value);
        object GetUserPreference(string name);
        bool GetUserPreferenceBool(string name);
        bool GetUserPreferenceBool(string name, bool defaultValue);
        string GetUserPreferenceString(string name);

    }
}
