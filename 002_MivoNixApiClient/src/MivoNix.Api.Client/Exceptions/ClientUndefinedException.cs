/*
 * Defines an exception type whose three constructors pass their arguments straight to the base
 * Exception constructors, adding no behaviour.
 */
using System;

namespace MivoNix.Api.Client.Exceptions
{
    public class ClientUndefinedException : Exception
    {
        public ClientUndefinedException()
        { }

        public ClientUndefinedException(string message) : base(message)
        { }

        public ClientUndefinedException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
