/*
 * Holds a list of feed items with an expiry time, a set of string ids and a flag marking the
 * feed's end.
 */
using ValtaVan.Models.Feed;
using System;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Models
{
    public class FeedCache
    {
        public DateTime Expires { get; set; }
        public List<FeedItem> Items { get; set; }
        public bool IsFeedEnd { get; set; }
        public HashSet<string> PagIds { get; set; }
        public FeedCache()
        {
                
        }
    }
}
