/*
 * Carries one optional message string.
 */
namespace ValtaVan.Models.Logging;

public class LogInfo
{
    public string? Message { get; set; }
}
