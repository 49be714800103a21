/*
 * Holds the list of update records inside a download reply.
 */
using System.Collections.Generic;

namespace com.zenvolia.ygorules.Network
{
    public class UpdateSet
    {
        public long LatestUpdate { get; set; }
        public List<Update> Updates { get; set; }
    }
}
