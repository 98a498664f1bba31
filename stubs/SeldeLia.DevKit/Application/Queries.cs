// Replaces the maker's framework: the query base types, written from how the tracking module uses them.
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Application.Queries;

public abstract class BaseQuery<TResult> : IRequest<TResult>
{
    protected BaseQuery(QueryOptions? options)
    {
        Options = options;
    }

    public QueryOptions? Options { get; }
}

public abstract class BaseQueryHandler
{
    protected readonly IMapper _mapper;
    protected readonly ILogger _logger;

    protected BaseQueryHandler(IMapper mapper, ILogger logger)
    {
        _mapper = mapper;
        _logger = logger;
    }
}
