/*
 * Internal contract with one parameterless asynchronous Remove operation.
 */
namespace SeldeLia.DevKit.Tracking.Domain;

internal interface IOldChangesRemover
{
    Task Remove();
}
