// Stand-in for the maker's CommonLibrary (not to be had): results of operations that can fail, and their chaining.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonLibrary.Exceptions
{
    public class Result
    {
        public bool IsSuccess { get; }
        public bool IsFailure => !IsSuccess;
        public string Error { get; }

        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public static Result Ok() => new Result(true, string.Empty);
        public static Result Fail(string error) => new Result(false, error);
        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, string.Empty);
        public static Result<T> Fail<T>(string error) => new Result<T>(default(T), false, error);

        /// <summary>
        /// Fails when any result failed, with the errors of all failed results, one a line.
        /// </summary>
        public static Result Combine(IEnumerable<Result> results)
        {
            var errors = results.Where(r => r.IsFailure).Select(r => r.Error).ToArray();
            return errors.Length == 0 ? Ok() : Fail(string.Join(Environment.NewLine, errors));
        }

        // The chain: each step runs only on success, except OnFailure (only on failure) and OnBoth
        // (always); a failure passes down the chain with its error.

        public Result OnSuccess(Action action)
        {
            if (IsSuccess)
            {
                action();
            }
            return this;
        }

        public Result OnSuccess(Func<Result> func) => IsSuccess ? func() : this;

        public Result<K> OnSuccess<K>(Func<Result<K>> func) => IsSuccess ? func() : Fail<K>(Error);

        public Result OnFailure(Action<string> action)
        {
            if (IsFailure)
            {
                action(Error);
            }
            return this;
        }

        public Result OnBoth(Action action)
        {
            action();
            return this;
        }

        public Result Ensure(Func<bool> predicate, string error)
        {
            return IsFailure || predicate() ? this : Fail(error);
        }
    }

    public class Result<T> : Result
    {
        private readonly T value;

        protected internal Result(T value, bool isSuccess, string error) : base(isSuccess, error)
        {
            this.value = value;
        }

        public T Value
        {
            get
            {
                if (IsFailure)
                {
                    throw new InvalidOperationException("A failed result has no value: " + Error);
                }
                return value;
            }
        }

        public Result<T> OnSuccess(Action<T> action)
        {
            if (IsSuccess)
            {
                action(Value);
            }
            return this;
        }

        public Result OnSuccess(Func<T, Result> func) => IsSuccess ? func(Value) : this;

        public Result<K> OnSuccess<K>(Func<T, Result<K>> func) => IsSuccess ? func(Value) : Fail<K>(Error);

        public new Result<T> OnFailure(Action<string> action)
        {
            base.OnFailure(action);
            return this;
        }
    }
}
