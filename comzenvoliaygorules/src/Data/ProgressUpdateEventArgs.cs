/*
 * Carries a progress message to event handlers, and Finished marks the final update. The
 * one-argument constructor leaves Finished false, so completion is signalled by the two-argument
 * form or by setting Finished.
 */
using System;

namespace com.zenvolia.ygorules.Data
{
    public class ProgressUpdateEventArgs : EventArgs
    {
        public string ProgressUpdate { get; set; }

        public bool Finished { get; set; }

        public ProgressUpdateEventArgs(string progressUpdate)
        {
            this.ProgressUpdate = progressUpdate;
            this.Finished = false;
        }

        public ProgressUpdateEventArgs(string progressUpdate, bool finished)
        {
            this.ProgressUpdate = progressUpdate;
            this.Finished = finished;
        }
    }
}
