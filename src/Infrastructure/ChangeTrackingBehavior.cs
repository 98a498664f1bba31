/*
 * Records a per-entity change history whenever an entity-changed notification arrives. Handle
 * serializes the entity snapshot to JSON, loads the last stored change for the same entity id, and
 * diffs the two snapshots through CompareSnapshots, CompareJObjects and CompareJArrays. If
 * anything differs, a Change holding the full new snapshot and its ChangeItems is saved and the
 * entity's history is trimmed to the configured maximum. Each saved snapshot becomes the baseline
 * for the next event.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Tracking.Domain;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SeldeLia.DevKit.Core.Extensions;

namespace SeldeLia.DevKit.Tracking.Infrastructure;

internal class ChangeTrackingBehavior : INotificationHandler<EntityChangedEvent<AggregateRoot>>
{
    private readonly IChangeRepository _changeRepository;
    private readonly ICurrentUser _currentUser;
    private readonly ILogger<ChangeTrackingBehavior> _logger;
    private readonly ISettingAccessorService _settingAccessorService;

    public ChangeTrackingBehavior(IChangeRepository changeRepository,
        ICurrentUser currentUser,
        ISettingAccessorService settingAccessorService,
        ILogger<ChangeTrackingBehavior> logger)
    {
        _changeRepository = changeRepository;
        _currentUser = currentUser;
        _logger = logger;
        _settingAccessorService = settingAccessorService;
    }

    /// <summary>
    /// Every early return leaves the history unchanged; any exception inside the try block is
    /// logged and not rethrown, so a tracking failure does not propagate out of Handle.
    /// </summary>
    public async Task Handle(EntityChangedEvent<AggregateRoot> request, CancellationToken cancellationToken)
    {
        if (!_settingAccessorService.Settings.Tracking.Enabled)
        {
            return;
        }
        
        try
        {
            if (request is null)
            {
                _logger.LogDebug("EntityChangedEvent request is null, skipping change tracking.");
                return;
            }
            
            if (request.EntitySnapshot is null)
            {
                _logger.LogDebug("EntitySnapshot is null in EntityChangedEvent, skipping change tracking.");
                return;
            }

            if (string.IsNullOrWhiteSpace(request.EntitySnapshot.Id))
            {
                _logger.LogDebug("EntitySnapshot.Id is null or empty, skipping change tracking.");
                return;
            }

            // The previous change supplies the baseline snapshot; for an entity with no history it
            // is null, and every property is then reported as Added.
            var lastChange = await _changeRepository.GetLastChange(request.EntitySnapshot.Id);

            // Enums are written as names, so stored snapshots and ChangeItem values show names,
            // and a snapshot saved with these settings compares equal to a new one whose enums are
            // unchanged.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() }
            };

            var currentSnapshotJson = JsonConvert.SerializeObject(request.EntitySnapshot, jsonSerializerSettings);
            
            if (string.IsNullOrWhiteSpace(currentSnapshotJson))
            {
                _logger.LogDebug("Serialized currentSnapshotJson is null or empty for entity {EntityId}, skipping change tracking.",
                    request.EntitySnapshot.Id);
                return;
            }
            
            // Example: previous {"Name":"A","Tags":["x"]} and current
            // {"Name":"B","Tags":["x","y"]} yield Name Edited from A to B and Tags[1] Added with
            // y.
            var changeItems = CompareSnapshots(lastChange?.Snapshot, currentSnapshotJson);

            // An event whose snapshot differs only in Version, CreationTime or ModificationTime,
            // which the diff ignores, adds nothing to the history.
            if (changeItems.Count == 0)
            {
                return;
            }

            // The title falls back to "Unknown Change" and is stored after RemoveSpaces;
            // MappingProfile applies ToSpacedWords when it is read back as a DTO.
            var changeTitle = (request.ChangeTitle ?? "Unknown Change").RemoveSpaces();

            // The runtime class name is used, not the AggregateRoot type parameter, so each
            // concrete entity type gets its own EntityType value.
            var entityType = request.EntitySnapshot.GetType().Name;

            var change = Change.Create(
                request.EntitySnapshot.Id,
                entityType,
                changeTitle,
                _currentUser.GetUserId(),
                request.EntitySnapshot.Version,
                currentSnapshotJson);

            change.SetChangeItems(changeItems);

            await _changeRepository.AddAsync(change);

            // Pruning runs after the insert, so at most MaxRecordsPerEntity changes remain.
            await RemoveOldOrExcessChanges(request.EntitySnapshot.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
        }
    }

    /// <summary>
    /// Counts the entity's stored changes and asks the repository to remove the amount above
    /// Tracking.MaxRecordsPerEntity; for example 12 stored with a limit of 10 requests removal of
    /// 2. Which records go is decided by RemoveExcessChanges, and at or under the limit nothing is
    /// called.
    /// </summary>
    private async Task RemoveOldOrExcessChanges(string entityId)
    {
        if (string.IsNullOrWhiteSpace(entityId))
        {
            _logger.LogDebug("entityId is null or empty, skipping cleanup of old changes.");
            return;
        }

        var count = await _changeRepository.ChangesCount(entityId);

        if (count > _settingAccessorService.Settings.Tracking.MaxRecordsPerEntity)
        {
            var numberOfRecordsToBeRemoved = count - _settingAccessorService.Settings.Tracking.MaxRecordsPerEntity;
            await _changeRepository.RemoveExcessChanges(entityId, Convert.ToInt32(numberOfRecordsToBeRemoved));
        }
    }

    /// <summary>
    /// Parses both JSON strings and starts the recursive diff at the root with an empty path; an
    /// empty previous snapshot means no baseline. If either snapshot fails to parse, the failure is
    /// logged and the list stays empty, so Handle stores nothing for that event.
    /// </summary>
    private List<ChangeItem> CompareSnapshots(string? previousSnapshotJson, string currentSnapshotJson)
    {
        var changes = new List<ChangeItem>();

        if (string.IsNullOrWhiteSpace(currentSnapshotJson))
        {
            _logger.LogDebug("currentSnapshotJson is null or empty, skipping snapshot comparison.");
            return changes;
        }

        try
        {
            var previousSnapshot = string.IsNullOrWhiteSpace(previousSnapshotJson) ? null : JObject.Parse(previousSnapshotJson);
            var currentSnapshot = JObject.Parse(currentSnapshotJson);

            if (currentSnapshot is null)
            {
                _logger.LogDebug("Failed to parse currentSnapshotJson to JObject, skipping snapshot comparison.");
                return changes;
            }

            CompareJObjects(previousSnapshot, currentSnapshot, changes, "");
        }
        catch (JsonException jsonEx)
        {
            _logger.LogDebug(jsonEx, "Failed to parse JSON snapshot during comparison.");
            // Not critical: just skip comparison if snapshots are invalid.
        }

        return changes;
    }

    /// <summary>
    /// Walks the current object's properties, recursing into nested objects and arrays and
    /// recording each scalar that differs from the same-named property in previous, then walks
    /// previous to record names absent from current as Removed. Paths are dotted from parentPath,
    /// so City inside Address is reported as Address.City.
    /// </summary>
    private void CompareJObjects(JObject? previous, JObject current, List<ChangeItem> changes, string parentPath)
    {
        if (changes is null)
        {
            _logger.LogDebug("changes collection is null in CompareJObjects, skipping comparison.");
            return;
        }

        if (current is null)
        {
            _logger.LogDebug("current JObject is null in CompareJObjects at path {ParentPath}, skipping comparison.",
                parentPath ?? "root");
            return;
        }

        // These names are skipped at every nesting level, not only at the root, because the check
        // uses the bare property name.
        var systemProperties = new HashSet<string>
        {
            "Version",
            "CreationTime",
            "ModificationTime"
        };

        var currentProperties = current.Properties();

        if (currentProperties is null)
        {
            _logger.LogDebug("current.Properties() is null in CompareJObjects at path {ParentPath}, skipping comparison.",
                parentPath ?? "root");
            return;
        }

        foreach (var property in currentProperties)
        {
            if (property is null)
            {
                _logger.LogDebug("property is null in current snapshot at path {ParentPath}, skipping.",
                    parentPath ?? "root");
                continue;
            }

            if (systemProperties.Contains(property.Name))
            {
                continue;
            }

            var propertyName = string.IsNullOrEmpty(parentPath)
                ? property.Name
                : $"{parentPath}.{property.Name}";

            var currentValue = property.Value;
            // A missing property or a null previous object gives a null previousValue, which
            // DeepEquals treats as unequal to any current token, including a JSON null, so a newly
            // present property is always recorded.
            var previousValue = previous?[property.Name];

            if (currentValue is null)
            {
                _logger.LogDebug("currentValue is null for property {PropertyName}, skipping.", propertyName);
                continue;
            }

            // Nested objects and arrays produce no item of their own; if the previous token there
            // was of another kind, the cast gives null and every nested scalar is reported as
            // Added.
            if (currentValue.Type == JTokenType.Object)
            {
                CompareJObjects(previousValue as JObject, currentValue as JObject, changes, propertyName);
            }
            else if (currentValue.Type == JTokenType.Array)
            {
                CompareJArrays(previousValue as JArray, currentValue as JArray, changes, propertyName);
            }
            else
            {
                if (!JToken.DeepEquals(previousValue, currentValue))
                {
                    var changeType = GetChangeType(previous, property.Name);

                    var changeItem = ChangeItem.Create(
                        propertyName,
                        previousValue?.ToString(),
                        currentValue.ToString(),
                        changeType);

                    changes.Add(changeItem);
                }
            }
        }

        // Check for removed properties
        if (previous is not null)
        {
            var previousProperties = previous.Properties();

            if (previousProperties is not null)
            {
                foreach (var property in previousProperties)
                {
                    if (property is null)
                    {
                        _logger.LogDebug("property is null in previous snapshot at path {ParentPath}, skipping.",
                            parentPath ?? "root");
                        continue;
                    }

                    if (systemProperties.Contains(property.Name))
                    {
                        continue;
                    }

                    var propertyName = string.IsNullOrEmpty(parentPath)
                        ? property.Name
                        : $"{parentPath}.{property.Name}";

                    // Removed is recorded only when the name is absent from current; a property
                    // still present with a JSON null was already recorded as an edit in the first
                    // loop.
                    var exists = current?.Properties()?.Any(p => p?.Name == property.Name) ?? false;

                    if (!exists)
                    {
                        // The removed value is stored whole, so a nested object becomes one item
                        // holding its full JSON text.
                        var previousValueStr = property.Value?.ToString();
                        var changeItem = ChangeItem.Create(
                            propertyName,
                            previousValueStr!,
                            null!,
                            ChangeType.Removed);

                        changes.Add(changeItem);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses only between Edited and Added; a null previous object, or one lacking the name,
    /// gives Added.
    /// </summary>
    private ChangeType GetChangeType(JObject? previousSnapshot, string propertyName)
    {
        if (previousSnapshot is null)
        {
            return ChangeType.Added;
        }

        var exists = previousSnapshot.Properties().Any(p => p.Name == propertyName);

        return exists ? ChangeType.Edited : ChangeType.Added;
    }

    /// <summary>
    /// Pairs elements by index up to the longer length: extra current elements are Added, missing
    /// ones Removed, and differing pairs Edited, each under a path like Tags[2]. An insertion at
    /// the front therefore shows as edits at every later index plus one addition at the end.
    /// </summary>
    private void CompareJArrays(JArray? previous, JArray? current, List<ChangeItem> changes, string propertyName)
    {
        if (changes is null)
        {
            _logger.LogDebug("changes collection is null in CompareJArrays, skipping comparison.");
            return;
        }

        if (current is null)
        {
            _logger.LogDebug("current JArray is null for property {PropertyName}, skipping array comparison.",
                propertyName ?? "unknown");
            return;
        }

        var previousItems = previous?.ToList() ?? new List<JToken>();
        var currentItems = current.ToList();

        if (currentItems is null)
        {
            _logger.LogDebug("currentItems is null for property {PropertyName}, skipping array comparison.",
                propertyName ?? "unknown");
            return;
        }

        // Example: previous [a,b,c] and current [a,x] give maxLength 3, Tags[1] Edited from b to x
        // and Tags[2] Removed with c.
        var maxLength = Math.Max(previousItems.Count, currentItems.Count);

        for (var i = 0; i < maxLength; i++)
        {
            var previousItem = i < previousItems.Count ? previousItems[i] : null;
            var currentItem = i < currentItems.Count ? currentItems[i] : null;

            if (previousItem is null && currentItem is not null)
            {
                if (currentItem.Type == JTokenType.Object)
                {
                    // A new object element is diffed against no baseline, so each of its scalars
                    // becomes an Added item under a path such as Items[1].Name.
                    CompareJObjects(null, currentItem as JObject, changes, $"{propertyName}[{i}]");
                }
                else
                {
                    var currentValue = currentItem?.ToString();
                    var changeItem = ChangeItem.Create(
                        $"{propertyName}[{i}]",
                        null!,
                        currentValue!,
                        ChangeType.Added);

                    changes.Add(changeItem);
                }
            }
            else if (previousItem is not null && currentItem is null)
            {
                if (previousItem.Type == JTokenType.Object)
                {
                    // Diffing a vanished object element against an empty object reports each of
                    // its properties as Removed, for example Items[1].Name.
                    CompareJObjects(previousItem as JObject, new JObject(), changes, $"{propertyName}[{i}]");
                }
                else
                {
                    var previousValueStr = previousItem?.ToString();
                    var changeItem = ChangeItem.Create(
                        $"{propertyName}[{i}]",
                        previousValueStr!,
                        null!,
                        ChangeType.Removed);

                    changes.Add(changeItem);
                }
            }
            else if (previousItem is not null && currentItem is not null)
            {
                // Two objects at the same index are diffed property by property; any other
                // differing pair, such as an object replaced by a scalar, becomes one Edited item.
                if (previousItem.Type == JTokenType.Object && currentItem.Type == JTokenType.Object)
                {
                    CompareJObjects(previousItem as JObject, currentItem as JObject, changes, $"{propertyName}[{i}]");
                }
                else if (!JToken.DeepEquals(previousItem, currentItem))
                {
                    var changeItem = ChangeItem.Create(
                        $"{propertyName}[{i}]",
                        previousItem?.ToString(),
                        currentItem?.ToString(),
                        ChangeType.Edited);

                    changes.Add(changeItem);
                }
            }
        }
    }
}
