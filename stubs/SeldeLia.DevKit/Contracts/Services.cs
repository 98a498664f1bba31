// Replaces the maker's framework: the settings and user contracts, written from how the tracking module uses them.
namespace SeldeLia.DevKit.Contracts.Services;

public class TrackingSettings
{
    public bool Enabled { get; set; }
    public int MaxRecordsPerEntity { get; set; }
    public int DaysRetentionLimit { get; set; }
}

public class Settings
{
    public TrackingSettings Tracking { get; set; } = new();
}

public interface ISettingAccessorService
{
    Settings Settings { get; }
}

/// <summary>
/// Serves the Settings it is given.
/// </summary>
public class SettingAccessorService : ISettingAccessorService
{
    public SettingAccessorService(Settings settings)
    {
        Settings = settings;
    }

    public Settings Settings { get; }
}

public interface ICurrentUser
{
    string? GetUserId();
}

public interface IUserAccessorService
{
    Task<string?> GetEmailByUserIdIfExists(string userId);
    Task<string?> GetUserIdByEmailIfExists(string email);
}
