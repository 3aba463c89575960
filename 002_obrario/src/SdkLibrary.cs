using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace obrario
{
    public static class SdkLibrary
    {
        /// <summary>
        /// The native SDK library: libobrario.so on Linux, obrario.dll on Windows.
        /// </summary>
        public const string LibraryName = "obrario";

        /// <summary>
        /// Copies event parameters into the native name/value array, in the dictionary's
        /// enumeration order.
        /// </summary>
        internal static CParam[] ToParams(Dictionary<string, string> parameters)
        {
            var i = 0;
            var result = new CParam[parameters.Count];
            foreach (var param in parameters)
            {
                result[i++] = new CParam(param.Key, param.Value);
            }

            return result;
        }

        /// <summary>
        /// Pack = 1 struct of two string pointers, the same record as Vending's paywall parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CParam
        {
            public string name;
            public string value;
            public CParam(string name, string value)
            {
                this.name = name;
                this.value = value;
            }
        }
    }
}
