using System;
using System.Runtime.Serialization;

namespace Esri.ArcGISRuntime
{
    /// <summary>
    /// Provides an exception for handling DirectX related errors.
    /// </summary>
    [Serializable]
    public sealed class ArcGISDirectXException : Exception
    {
        /// <summary>
        /// This internal method is the default DirectX error handler of the DirectX device wrapper.
        /// It is called when an error occurs in native code and throws an <see cref="ArcGISDirectXException"/> to indicate the error.
        /// </summary>
        /// <param name="errorMessage">The error message reported by native code.</param>
        internal static void HandleDxError(String errorMessage)
        {
            // This method always throws and never returns normally.
            throw new ArcGISDirectXException(errorMessage);
        }

        private ArcGISDirectXException(string message) : base(message)
        {
        }

        /// <summary>
        /// The [Serializable] attribute needs this constructor so the exception can be
        /// deserialized.
        /// </summary>
        private ArcGISDirectXException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
