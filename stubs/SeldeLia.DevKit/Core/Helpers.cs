// Replaces the maker's framework: the helpers, written from how the tracking module uses them.
using System.Net.Mail;

namespace SeldeLia.DevKit.Core.Helpers;

public enum SortOrder
{
    Ascending,
    Descending
}

public class QueryOptions
{
}

/// <summary>
/// Marks a query whose result the request dispatcher keeps out of its log.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DoNotLogQueryResultAttribute : Attribute
{
}

public static class InputValidator
{
    public static bool IsValidEmail(string input)
    {
        return MailAddress.TryCreate(input, out var address) && address.Address == input;
    }
}

public class Result<T>
{
    private Result(bool isSuccess, T? value, string? message)
    {
        IsSuccess = isSuccess;
        Value = value;
        Message = message;
    }

    public bool IsSuccess { get; }
    public T? Value { get; }
    /// <summary>
    /// The failure's message; null on success.
    /// </summary>
    public string? Message { get; }

    public static Result<T> Success(T value) => new(true, value, null);
    public static Result<T> Failure(string message) => new(false, default, message);
}
