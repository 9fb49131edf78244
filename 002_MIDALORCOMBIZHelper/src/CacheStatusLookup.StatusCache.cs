/*
 * Reads status records for one company from a named NCache cache and converts them to service
 * DTOs; a separate helper returns one cached entry as JSON. get_status builds an object query that
 * filters by company and by any of the requested status IDs, runs it when IDs were given, and
 * copies each match into a new DTO. Each method opens its own cache handle, and they share no
 * state.
 */
using System.Collections;
using System.Collections.Generic;


namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        public static List<CyvaVel.WcfCommon.DTO.CooStatusDTO> get_status(string cache_name, int companyId, List<int> stats_int_list)
        {
            List<CyvaVel.WcfCommon.DTO.CooStatusDTO> status_list = new List<CyvaVel.WcfCommon.DTO.CooStatusDTO>();
            Alachisoft.NCache.Web.Caching.Cache nCache;

            nCache = Alachisoft.NCache.Web.Caching.NCache.InitializeCache(cache_name);
          
            //search for statuses
            System.Collections.Hashtable attributeValues;
                
            attributeValues = new System.Collections.Hashtable();
            System.Collections.IDictionary entries;

            string sql = "SELECT CyvaVel.Distributed.CacheDTO.StatusCacheDTO WHERE  (this.companyId_NI= " + companyId + ")  ";

            string idConditions = string.Empty;
            foreach (int statusId in stats_int_list)
            {
                idConditions += " or this.ID = " + statusId;

            }
            // For IDs 3 and 7, idConditions is " or this.ID = 3 or this.ID = 7". The regex drops
            // the leading "or", giving "and ( this.ID = 3 or this.ID = 7 )". An empty list would
            // give "and ( )", but the count check below keeps that query from running.
            sql = sql + " and (" + System.Text.RegularExpressions.Regex.Replace(idConditions, @"^\s*?or", "") + " )";

            //search in NCache    

            if (stats_int_list.Count > 0) {
               entries = nCache.SearchEntries(sql, attributeValues);

                if (entries.Count > 0)
                {
                    IDictionaryEnumerator enumerator = entries.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        CyvaVel.Distributed.CacheDTO.StatusCacheDTO cachedStatus = (CyvaVel.Distributed.CacheDTO.StatusCacheDTO)enumerator.Value;
                        CyvaVel.WcfCommon.DTO.CooStatusDTO status = new CyvaVel.WcfCommon.DTO.CooStatusDTO();
                        CyvaVel.Core.CompareDiff.CopyCacheDTOToClass(cachedStatus, status);
                        // data1 is blanked after the copy, so every returned DTO holds an empty
                        // string there, whatever the cached entry held.
                        status.data1 = "";

                        status_list.Add(status);

                    } //end-while		
                }
            }

            //dispose cache object
            nCache.Dispose();
            return status_list;

        }
        public static string test_cache(string cache_name, string key)
        {
            Alachisoft.NCache.Web.Caching.Cache nCache;

            nCache = Alachisoft.NCache.Web.Caching.NCache.InitializeCache(cache_name);
            var cached = nCache.Get(key);
            // If Get returns null for the key, the result is the JSON text null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(cached);
              
        }

    }

   
}
