/*
 * Reads one configuration value by key from the inherited configurations collection, giving an
 * empty string when no entry matches.
 */
using System.Linq;

namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        public GETDATA(object[] args) : base(args)
        {
        }

        public string getConfig(string key)
        {
            // Duplicate keys resolve to the first match.
            var config = configurations.FirstOrDefault(t => t.configuration_key == key);
            if (config != null)
            {
                return config.configuration_value;
            }
            else
                return string.Empty;
        }

      
    }
}
