/*
 * Holds one log entry: text, a user Guid, a time, a pattern number, item, category and company ids
 * and a type string; every field except ID may be null.
 */
using System;

namespace CyvaVel.Data.Mapping
{
    public partial class CooLog
    {
        public int ID { get; set; }
        public string Logtxt { get; set; }
        public Nullable<Guid> Loguser { get; set; }
        public Nullable<DateTime> LogTime { get; set; }
        public Nullable<int> Logpattern { get; set; }
        public Nullable<int> itemId { get; set; }
        public Nullable<int> categoryId { get; set; }
        public string ctype { get; set; }
        public Nullable<int> companyId { get; set; }
    }
}
