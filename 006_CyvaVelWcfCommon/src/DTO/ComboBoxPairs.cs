/*
 * Two key/value pair types that differ only in the type of the value, string or int.
 */
using System;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class ComboBoxPairs
    {
        /// <summary>
        /// There is no parameterless constructor, so code that creates a pair must pass both the
        /// key and the value.
        /// </summary>
        public ComboBoxPairs(string _key, string _value)
        {
            _Key = _key;
            _Value = _value;
        }
        public string _Key { get; set; }
        public string _Value { get; set; }
    }

    [Serializable]
    public class ComboBoxPairsInt
    {
        public ComboBoxPairsInt(string _key, int _value)
        {
            _Key = _key;
            _Value = _value;
        }
        public string _Key { get; set; }
        public int _Value { get; set; }
    }
}
