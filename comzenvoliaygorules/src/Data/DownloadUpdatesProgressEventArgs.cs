/*
 * Carries one progress message from the update flow to event subscribers.
 */
using System;

namespace com.zenvolia.ygorules.Data
{
	public class DownloadUpdatesProgressEventArgs: EventArgs
	{
        public string Status { get; set; }

        public DownloadUpdatesProgressEventArgs(string status)
        {
            this.Status = status;
        }
	}
}
