/*
 * Signature for handlers that receive a search event and its SearchEventArgs.
 */
namespace com.zenvolia.ygorules.Screens
{
    public delegate void OnSearchHandler(object sender, SearchEventArgs e);
}
