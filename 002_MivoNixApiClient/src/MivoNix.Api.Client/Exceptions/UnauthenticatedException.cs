/*
 * Defines an exception type whose three constructors pass their arguments straight to the base
 * Exception constructors, adding no behaviour.
 */
using System;

namespace MivoNix.Api.Client.Exceptions
{
    public class UnauthenticatedException : Exception
    {
        public UnauthenticatedException()
        { }

        public UnauthenticatedException(string message) : base(message)
        { }

        public UnauthenticatedException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
