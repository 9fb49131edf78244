/*
 * Parses a string into a Guid through the ole32 CLSIDFromString call, returning false and
 * Guid.Empty for null, empty or rejected input.
 */
using System;
using System.Runtime.InteropServices;

namespace CyvaVel.Core
{
    public class COMIntertop
    {
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
        public static extern int CLSIDFromString(string sz, out Guid clsid);
        public static Boolean TryStrToGuid(string s, out Guid value)
        {
            if (s == null || s == "")
            {
                value = Guid.Empty;
                return false;
            }
            int hr = CLSIDFromString(s, out value);

            // A non-negative HRESULT means success; any negative code counts as failure.
            if (hr >= 0)
                return true;
            value = Guid.Empty;
            return false;

        }
    }
}
