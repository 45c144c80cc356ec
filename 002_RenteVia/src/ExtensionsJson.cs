using System;

namespace RenteVia
{
    ///<summary>
    /// MonoDevelop/Xamarin Studio does not support .NET 4.5 so while the Live Library is .NET 4.5
    /// the .NET 3.5 compatibility library needs to match the function signatures but throw a NotImplemented exception.
    ///</summary>
    public static class ExtensionsJson
    {
        /// <summary>
        /// Kept only so callers compile against the same signature, and it always throws.
        /// </summary>
        public static string Serialise(this IToolOpData toolOp)
        {
            throw new NotImplementedException("Not implemented on .NET 3.9");
        }

        /// <summary>
        /// Always throws, like Serialise.
        /// </summary>
        public static void Deserialise(this IToolOpData toolOp, string json)
        {
            throw new NotImplementedException("Not implemented on .NET 3.9");      
        }
    }
}
