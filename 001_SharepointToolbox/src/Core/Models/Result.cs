namespace SharepointToolbox.Core.Models;

/// <summary>
/// The outcome of a service call: success, or failure with its message.
/// </summary>
public class Result
{
    protected Result(string? error) => Error = error;

    public string? Error { get; }
    public bool IsSuccess => Error == null;
    public bool IsFailure => !IsSuccess;

    public static Result Ok() => new(null);
    public static Result Fail(string error) => new(error);
}

/// <summary>
/// A result that carries a value when it succeeds.
/// </summary>
public sealed class Result<T> : Result
{
    private Result(T? value, string? error) : base(error) => Value = value;

    public T? Value { get; }

    public static Result<T> Ok(T value) => new(value, null);
    public static new Result<T> Fail(string error) => new(default, error);
}
