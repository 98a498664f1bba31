// Stand-ins for the sign-in service, which is not rebuilt: a current user that is given, and an
// in-memory directory of the users that are given.
namespace SeldeLia.DevKit.Contracts.Services;

public class CurrentUserStandIn : ICurrentUser
{
    public CurrentUserStandIn(string? userId)
    {
        UserId = userId;
    }

    public string? UserId { get; set; }

    public string? GetUserId() => UserId;
}

public class UserDirectoryStandIn : IUserAccessorService
{
    private readonly IReadOnlyDictionary<string, string> _emailsByUserId;

    public UserDirectoryStandIn(IReadOnlyDictionary<string, string> emailsByUserId)
    {
        _emailsByUserId = emailsByUserId;
    }

    public Task<string?> GetEmailByUserIdIfExists(string userId)
    {
        return Task.FromResult(userId is not null && _emailsByUserId.TryGetValue(userId, out var email) ? email : null);
    }

    public Task<string?> GetUserIdByEmailIfExists(string email)
    {
        return Task.FromResult<string?>(_emailsByUserId
            .FirstOrDefault(u => string.Equals(u.Value, email, StringComparison.OrdinalIgnoreCase)).Key);
    }
}
