/*
 * Implements IOldChangesRemover by passing the configured Tracking.DaysRetentionLimit to
 * IChangeRepository.RemoveOldChanges, which decides which changes count as old. It does nothing
 * while tracking is disabled, the same setting ChangeTrackingBehavior.Handle checks. It
 * complements the per-entity count limit applied each time a change is saved.
 */
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Tracking.Domain;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.Infrastructure;

internal class OldEntityChangesRemover : IOldChangesRemover
{
    private readonly ILogger<OldEntityChangesRemover> _logger;
    private readonly IChangeRepository _changeRepository;
    private readonly ISettingAccessorService _settingAccessorService;
    
    public OldEntityChangesRemover(ISettingAccessorService settingAccessorService, ILogger<OldEntityChangesRemover> logger,
        IChangeRepository changeRepository)
    {
        _settingAccessorService = settingAccessorService;
        _logger = logger;
        _changeRepository = changeRepository;
    }

    public async Task Remove()
    {
        if (!_settingAccessorService.Settings.Tracking.Enabled)
        {
            return;
        }
        
        _logger.LogDebug("Removing old Changes ...");

        await _changeRepository.RemoveOldChanges(_settingAccessorService.Settings.Tracking.DaysRetentionLimit);
    }
}
