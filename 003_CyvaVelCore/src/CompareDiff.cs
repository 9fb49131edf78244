/*
 * Copies and compares property values between objects by reflection, each method working over
 * public instance properties that are readable, writable, non-indexed and have a non-virtual
 * getter, except the DataTable copy, which matches by column name. Two methods form a pair:
 * CopyClassToCacheDTO flattens a class into a DTO whose property names carry a type suffix such as
 * _G, _NG, _NB, _NI, _NS, _NDT or _NDC, storing GUIDs and dates as strings. CopyCacheDTOToClass
 * reads those suffixes back and converts each value into the class property named by the text
 * before the last underscore. The other methods copy or compare same-named properties directly,
 * and no method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;

namespace CyvaVel.Core
{
    public static class CompareDiff
    {
        /// <summary>
        /// Overwrites target properties with each non-null value from source, and a null in source
        /// leaves the target value as it was. Value-type properties are boxed and so are never
        /// null, meaning a 0 or false is still copied.
        /// </summary>
        public static void CopyNonNullProperties(object source, object target)
        {

            // Accepts the same runtime type, or a target whose direct base type is source's type.
            // Properties come from source's type, so setting them on target works because target
            // is that type or a subclass of it.
            if (source.GetType() != target.GetType() && source.GetType() != target.GetType().BaseType)
            {
                throw new ArgumentException("Objects must be of the same type");
            }

            // Indexers are excluded because GetValue with no index arguments fails for them, and
            // properties with virtual getters are skipped entirely.
            IEnumerable<PropertyInfo> sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => !p.GetIndexParameters().Any()).Where(p => p.CanRead && p.CanWrite).Where(p => !p.GetGetMethod().IsVirtual);

            foreach (PropertyInfo property in sourceProperties)
            {
                object val = property.GetValue(source, null);
                if (val != null)
                {
                    property.SetValue(target, val, null);
                }
            }
        }

        /// <summary>
        /// Returns true only when every filtered property of source equals the same-named property
        /// of target, stopping at the first difference. With no such properties, it returns true.
        /// </summary>
        public static Boolean Compare2Objs(object source, object target)
        {
            if (source.GetType() != target.GetType() && source.GetType() != target.GetType().BaseType)
            {
                throw new ArgumentException("Objects must be of the same type");
            }

            IEnumerable<PropertyInfo> sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => !p.GetIndexParameters().Any()).Where(p => p.CanRead && p.CanWrite).Where(p => !p.GetGetMethod().IsVirtual);
            foreach (PropertyInfo property in sourceProperties)
            {
                object oSource = property.GetValue(source, null);
                // Looked up by name on target's type, which resolves because target is source's
                // type or derives from it.
                PropertyInfo targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                object oTarget = targetProperty.GetValue(target, null);
                // Two nulls count as equal and the loop moves on, while a null against a non-null
                // value is a difference.
                if (oSource == null && oTarget != null)
                {
                    return false;
                }
                if (oTarget == null && oSource != null)
                {
                    return false;
                }
                // Equality uses the target value's Equals, so boxed values compare by value and
                // reference types compare by their own Equals. For example, two separate lists
                // with the same items differ unless their type overrides Equals.
                if (oSource != null && (!oTarget.Equals(oSource)))
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Copies a cache DTO into a class by splitting each source property name at its last
        /// underscore, and the suffix chooses how the value is converted into the class property
        /// named by the prefix. For example, OrderRef_NG holding a GUID string becomes a Guid? in
        /// OrderRef.
        /// </summary>
        public static void CopyCacheDTOToClass(object source, object target)
        {
            IEnumerable<PropertyInfo> sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => !p.GetIndexParameters().Any()).Where(p => p.CanRead && p.CanWrite).Where(p => !p.GetGetMethod().IsVirtual);

            foreach (PropertyInfo property in sourceProperties)
            {
                object oValue = property.GetValue(source, null);
                string targetName = string.Empty;
                // Requiring pos > 0 means there must be text before the underscore, so a name with
                // no underscore, or one starting with one, takes the plain same-name copy below. A
                // name with an underscore whose suffix matches no case, such as Created_By, is not
                // copied at all.
                int pos = property.Name.LastIndexOf('_');
                if (pos > 0)
                {
                    targetName = property.Name.Substring(0, pos);
                    switch (property.Name.Substring(pos))
                    {
                        case "_G":
                            PropertyInfo targetPropertyG = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyG && targetPropertyG.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                // For _G, null becomes Guid.Empty rather than null, and new Guid
                                // throws FormatException when the text is not a GUID.
                                Guid newG = Guid.Empty;
                                if (null != oNew)
                                    newG = new Guid(oNew.ToString());
                                targetPropertyG.SetValue(target, newG, null);
                            }
                            break;
                        case "_NG":
                            PropertyInfo targetPropertyNG = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyNG && targetPropertyNG.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                // For _NG, null stays null for a Guid? target.
                                Guid? newNG = null;
                                if (null != oNew)
                                    newNG = new Guid(oNew.ToString());
                                targetPropertyNG.SetValue(target, newNG, null);
                            }
                            break;
                        case "_NB":
                            PropertyInfo targetPropertyNB = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyNB && targetPropertyNB.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                bool? newNB = null;
                                // Convert.ToBoolean accepts bools, numbers (non-zero is true) and
                                // the strings True or False in any letter case.
                                if (null != oNew)
                                    newNB = Convert.ToBoolean(oNew);
                                targetPropertyNB.SetValue(target, newNB, null);
                            }
                            break;
                        case "_NI":
                            PropertyInfo targetPropertyNI = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyNI && targetPropertyNI.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                int? newNI = null;
                                if (null != oNew)
                                    newNI = Convert.ToInt32(oNew);
                                targetPropertyNI.SetValue(target, newNI, null);
                            }
                            break;
                        case "_NS":
                            PropertyInfo targetPropertyNS = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyNS && targetPropertyNS.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                short? newNS = null;
                                // The value is converted through Int32 and then cast to short, so
                                // in an unchecked context a value like 70000 wraps to 4464 instead
                                // of failing.
                                if (null != oNew)
                                    newNS = (short)Convert.ToInt32(oNew);
                                targetPropertyNS.SetValue(target, newNS, null);
                            }
                            break;
                        case "_NDT":
                            PropertyInfo targetPropertyNDT = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyNDT && targetPropertyNDT.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                DateTime? newNDT = null;
                                // Strings are parsed with the current culture, and the text
                                // written by CopyClassToCacheDTO has no fractional seconds, so
                                // those are lost on a round trip.
                                if (null != oNew)
                                    newNDT = Convert.ToDateTime(oNew);
                                targetPropertyNDT.SetValue(target, newNDT, null);
                            }
                            break;
                        case "_NDC":
                            PropertyInfo targetPropertyNDC = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != targetPropertyNDC && targetPropertyNDC.CanWrite)
                            {
                                object oNew = property.GetValue(source, null);
                                decimal? newNDC = null;
                                // For string input, Convert.ToDecimal depends on the current
                                // culture's decimal separator.
                                if (null != oNew)
                                    newNDC = Convert.ToDecimal(oNew);
                                targetPropertyNDC.SetValue(target, newNDC, null);
                            }
                            break;

                    }

                }
                else
                {
                    // In the plain copy, SetValue throws ArgumentException if the source value's
                    // type does not fit the target property.
                    PropertyInfo targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);

                    if (null != targetProperty && targetProperty.CanWrite)
                    {
                        targetProperty.SetValue(target, property.GetValue(source, null), null);
                    }
                }

            }
        }

        /// <summary>
        /// Works as the inverse of CopyCacheDTOToClass by walking the target DTO's properties and
        /// filling each suffixed name from the class property named by its prefix, so OrderRef_NG
        /// is filled from OrderRef. Suffixes with no case are left untouched.
        /// </summary>
        public static void CopyClassToCacheDTO(object source, object target)
        {
            IEnumerable<PropertyInfo> targetProperties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => !p.GetIndexParameters().Any()).Where(p => p.CanRead && p.CanWrite).Where(p => !p.GetGetMethod().IsVirtual);
            foreach (PropertyInfo property in targetProperties)
            {
                string sourceName = string.Empty;
                int pos = property.Name.LastIndexOf('_');
                if (pos > 0)
                {
                    sourceName = property.Name.Substring(0, pos);
                    switch (property.Name.Substring(pos))
                    {
                        case "_NG":
                        // Both GUID suffixes store the lowercase string form, and null stays null.
                        case "_G":
                            PropertyInfo sourcePropertyGNG = source.GetType().GetProperty(sourceName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != sourcePropertyGNG && property.CanWrite)
                            {
                                object oNew = sourcePropertyGNG.GetValue(source, null);
                                if (oNew == null)
                                    property.SetValue(target, oNew, null);
                                else
                                    property.SetValue(target, oNew.ToString().ToLower(), null);
                            }
                            break;
                        case "_NB":
                            PropertyInfo sourcePropertyNB = source.GetType().GetProperty(sourceName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != sourcePropertyNB && property.CanWrite)
                            {
                                object oNew = sourcePropertyNB.GetValue(source, null);
                                // For _NB the value is copied unchanged, so the DTO property must
                                // accept the class property's type.
                                if (oNew != null)
                                {
                                    property.SetValue(target, sourcePropertyNB.GetValue(source, null), null);
                                }
                                else
                                    property.SetValue(target, oNew, null);
                            }
                            break;
                        case "_NI":
                        // These numeric suffixes are also copied without conversion, so the DTO
                        // property type must match the class value.
                        case "_NS":
                        case "_NDC":
                            PropertyInfo sourcePropertyNINSNDC = source.GetType().GetProperty(sourceName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != sourcePropertyNINSNDC && property.CanWrite)
                            {
                                object oNew = sourcePropertyNINSNDC.GetValue(source, null);
                                if (oNew != null)
                                    property.SetValue(target, sourcePropertyNINSNDC.GetValue(source, null), null);
                                else
                                    property.SetValue(target, null, null);
                            }
                            break;
                        case "_NDT":
                            PropertyInfo sourcePropertyNDT = source.GetType().GetProperty(sourceName, BindingFlags.Public | BindingFlags.Instance);
                            if (null != sourcePropertyNDT && property.CanWrite)
                            {
                                object oNew = sourcePropertyNDT.GetValue(source, null);
                                // Dates become text in a 24-hour format without fractional seconds
                                // or offset, and the ':' is replaced by the current culture's time
                                // separator.
                                if (oNew != null)
                                    property.SetValue(target, Convert.ToDateTime(sourcePropertyNDT.GetValue(source, null)).ToString("yyyy-MM-dd HH:mm:ss"), null);
                                else
                                    property.SetValue(target, null, null);
                            }
                            break;

                    }
                }
                else
                {
                    PropertyInfo sourceProperty = source.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);

                    if (null != sourceProperty && property.CanWrite)
                        property.SetValue(target, sourceProperty.GetValue(source, null), null);
                }

            }
        }

        /// <summary>
        /// Copies every filtered source property to the same-named writable target property, nulls
        /// included, so unlike CopyNonNullProperties a null overwrites the target. Names missing on
        /// target are skipped.
        /// </summary>
        public static void CopyClassToDTO(object source, object target)
        {
            IEnumerable<PropertyInfo> sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => !p.GetIndexParameters().Any()).Where(p => p.CanRead && p.CanWrite).Where(p => !p.GetGetMethod().IsVirtual);
            foreach (PropertyInfo property in sourceProperties)
            {
                object oValue = property.GetValue(source, null);
                PropertyInfo targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);

                if (null != targetProperty && targetProperty.CanWrite)
                    targetProperty.SetValue(target, oValue, null);

            }
        }

        /// <summary>
        /// Fills target from row i, a zero-based index that must be below Rows.Count, by matching
        /// each column name to a property name case-sensitively. Columns without a property are
        /// skipped, and properties without a column keep their value.
        /// </summary>
        public static void CopyDataTableToDTO(DataTable source, object target, int i)
        {
            foreach (DataColumn column in source.Columns)
            {
                PropertyInfo targetProperty = target.GetType().GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance);

                if (null != targetProperty && targetProperty.CanWrite)
                {
                    object val = source.Rows[i][column.ColumnName];
                    // DBNull is turned into null so that nullable properties receive null instead
                    // of SetValue rejecting a DBNull value.
                    if (val == DBNull.Value) val = null;
                    targetProperty.SetValue(target, val, null);

                }

            }
        }


    }

}
