/*
 * Describes one cached update file for the cache API. CacheController never fills Größe.
 */
using System;

namespace Priletra.update.web.Models
{
    public class UpdateCacheEntry
    {
        public int Id { get; set; }
        public string Dateiname { get; set; }
        public string Version { get; set; }
        public DateTime LastAccess { get; set; }
        public long Größe { get; set; }
    }
}
