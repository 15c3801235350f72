/*
 * Carries either an operation's value or its error text. The constructor is internal to the
 * assembly, so results are built through the Ok and Fail factories.
 */
using System;

namespace BRAVEBEX.Definitions.General
{
    /// <summary>Outcome of an operation: a value, or the reason why there is none.</summary>
    public class Result<T>
    {
        readonly T _value;

        internal Result(bool isSuccess, T value, string error)
        {
            IsSuccess = isSuccess;
            _value = value;
            Error = error;
        }

        public bool IsSuccess { get; }
        public string Error { get; }
        /// <summary>
        /// Reading Value on a failed result throws InvalidOperationException carrying the error, so
        /// check IsSuccess first.
        /// </summary>
        public T Value => IsSuccess ? _value : throw new InvalidOperationException("Result failed: " + Error);
    }

    public static class Result
    {
        public static Result<T> Ok<T>(T value) => new(true, value, "");
        public static Result<T> Fail<T>(string error) => new(false, default!, error);
    }
}
