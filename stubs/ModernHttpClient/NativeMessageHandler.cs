// Stand-in for the ModernHttpClient package, which NuGet does not serve here and which only works
// inside iOS and Android apps. It holds just the members this project calls: the handler hands
// every request on to System.Net.Http's own HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }

    public class Resource
    {
        public class String
        {
            // Set by the app's Resource.UpdateIdValues, as a library resource id is.
            public static int library_name;
        }
    }
}
