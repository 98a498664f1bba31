// Replaces the maker's framework: the request dispatcher and the application service base, written from how the tracking module uses them.
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Application.Services;

public interface IRequestDispatcher
{
    Task<Result<TResult>> SendQuery<TResult>(BaseQuery<TResult> query);
}

/// <summary>
/// Sends a query through MediatR; a handler's exception becomes a failed Result with its message.
/// </summary>
public class RequestDispatcher : IRequestDispatcher
{
    private readonly ISender _sender;
    private readonly ILogger<RequestDispatcher> _logger;

    public RequestDispatcher(ISender sender, ILogger<RequestDispatcher> logger)
    {
        _sender = sender;
        _logger = logger;
    }

    public async Task<Result<TResult>> SendQuery<TResult>(BaseQuery<TResult> query)
    {
        try
        {
            var value = await _sender.Send(query);
            if (!query.GetType().IsDefined(typeof(DoNotLogQueryResultAttribute), true))
                _logger.LogDebug("{Query} returned {Result}", query.GetType().Name, value);
            return Result<TResult>.Success(value);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "{Query} failed", query.GetType().Name);
            return Result<TResult>.Failure(ex.Message);
        }
    }
}

public abstract class ApplicationService
{
    protected readonly IRequestDispatcher _requestDispatcher;

    protected ApplicationService(IRequestDispatcher requestDispatcher)
    {
        _requestDispatcher = requestDispatcher;
    }
}
