/*
 * Carries an actor id together with that actor's email.
 */
namespace SeldeLia.DevKit.Tracking.Dtos;

public class GetActorDto
{
    public string? ActorId { get; set; }
    public string? ActorEmail { get; set; }
}
