namespace SolviRo.Responses;

/// <summary>
/// Answer of a service call that hands back one text value in Message.
/// </summary>
public class ServiceResponse
{
    public string? Message { get; set; }
}
