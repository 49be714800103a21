/*
 * Downloads a card's image once into the app's personal folder and keeps it there as a cached
 * file. FixImageUrl first turns the "(default)" marker into a URL built from a base address, the
 * card's sort name and its last set. GetImagePath names the local file after the last segment of
 * that URL, so the same URL always maps to the same file. Network failures whose message text
 * matches a known case become Warning exceptions with a message for the user. Cancellation ends
 * the call quietly, and any other error propagates.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Dependencies;

namespace com.zenvolia.ygorules.Droid.Architecture
{
    /// <summary>
    /// Handles downloading images.  This also fixes image urls that point to the default image.
    /// </summary>
    internal class ImageHandler
    {
        //---------------------------------------------------------------------
        // Internal Methods
        //---------------------------------------------
        //---------------------------------------------------------------------

        /// <summary>
        /// Downloads the image from the url.
        /// </summary>
        /// <param name="card">The card.</param>
        internal static void DownloadImage(Card card)
        {
            try
            {
                // The URL is fixed before the path is computed, so the local file name comes from
                // the final URL and not from the "(default)" marker.
                var imageUrl = ImageHandler.FixImageUrl(card);
                string localPath = ImageHandler.GetImagePath(imageUrl);
                // An existing file counts as already downloaded, so nothing is fetched. Two URLs
                // that end in the same file name share one cached file.
                if (!File.Exists(localPath))
                {
                    // Don't have image here we get it
                    WebClient webClient = new WebClient();
                    var uri = new Uri(imageUrl);
                    byte[] imageData;
                    try
                    {
                        // The whole image is held in memory before anything is written, so a
                        // failed download leaves no file behind.
                        imageData = webClient.DownloadData(uri);
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled download returns without a file and without an error, so the
                        // next call tries again.
                        return;
                    }
                    finally
                    {
                        // The client is disposed whether the download succeeds, is cancelled or
                        // throws.
                        webClient.Dispose();
                    }

                    // Save the image locally; a failed write removes the partial file, so the
                    // image is downloaded again next time.
                    try
                    {
                        using (FileStream fs = new FileStream(localPath, FileMode.OpenOrCreate))
                        {
                            // Writes the full downloaded byte array in one call.
                            fs.Write(imageData, 0, imageData.Length);
                        }
                    }
                    catch (Exception)
                    {
                        File.Delete(localPath);
                        throw;
                    }
                }
            }
            catch (WebException ex)
            {
                // Matches on substrings of the exception message and stops at the first match, so
                // the order of these checks decides which message the user sees.
                if (ex.Message.Contains("NameResolutionFailure"))
                {
                    throw new Warning("The image server could not be found. Please make sure you have an internet connection and try again. If this continues to happen, please report this error to bug@support.example.");
                }
                else if (ex.Message.Contains("timed out"))
                {
                    throw new Warning("The image server is not responding. Please make sure you have an internet connection and try again. If this continues to happen, please report this error to bug@support.example.");
                }
                else if (ex.Message.Contains("ReceiveFailure"))
                {
                    throw new Warning("An error occurred in downloading the image. Please try again. If this continues to happen, please report this error to bug@support.example.");
                }
                else if (ex.Message.Contains("Network is unreachable"))
                {
                    throw new Warning("There is not a network connection.  Please connect to the internet and try again.");
                }
                else if (ex.Message.Contains("(500) Internal Server Error"))
                {
                    throw new Warning("The image server could not send the image. Please try again. If this continues to happen, please report this error to bug@support.example.");
                }
                else if (ex.Message.Contains("(503) Service Unavailable"))
                {
                    throw new Warning("The image server is temporarily unavailable. Please try again. If this continues to happen, please report this error to bug@support.example.");
                }
                else if (ex.Message.Contains("(504) Gateway Timeout"))
                {
                    throw new Warning("The image host is temporarily unavailable. Please try again. If this continues to happen, please report this error to bug@support.example.");
                }
                else
                {
                    // A WebException that matches none of the known texts is rethrown unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Fixes the image URL - This is the default image server url + sort name
        /// </summary>
        /// <param name="card">The card.</param>
        /// <returns>Fixed image url</returns>
        internal static string FixImageUrl(Card card)
        {
            string imageUrl = card.ImageUrl;

            // Only the exact, case-sensitive text "(default)" triggers the rebuild. Any other
            // value, including null, is returned as stored.
            if (imageUrl == "(default)")
            {
                // The RULES_IMAGES_URL environment variable overrides the built-in base and is
                // read again on every call. For example, sort name "Foo" with last set "ABC" gives
                // base + "Foo ABC.jpg".
                imageUrl = (Environment.GetEnvironmentVariable("RULES_IMAGES_URL") ?? "http://images.example/app/") + card.SortName + " " + card.GetLastSet() + ".jpg";
            }

            return imageUrl;
        }

        //---------------------------------------------------------------------
        // Public Methods
        //---------------------------------------------
        //---------------------------------------------------------------------

        /// <summary>
        /// Gets the name of the file from URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>File name</returns>
        public static string GetFileNameFromUrl(string url)
        {
            // Null or blank input gives an empty name, not an exception.
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            // LastIndexOf returns -1 when there is no slash, and adding 1 gives 0, so the whole
            // string comes back. For example, "a/b/c.jpg" gives "c.jpg" and "c.jpg" stays "c.jpg".
            return url.Substring(url.LastIndexOf("/", StringComparison.Ordinal) + 1);
        }

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <param name="imageUrl">The image URL.</param>
        /// <returns>Image path</returns>
        internal static string GetImagePath(string imageUrl)
        {
            // Images are saved in the Personal special folder, next to each other with no
            // subfolders.
            string pictureFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var fileName = ImageHandler.GetFileNameFromUrl(imageUrl);
            // With an empty file name, Path.Combine returns the folder path itself.
            return Path.Combine(pictureFolderPath, fileName);
        }
    }
}
