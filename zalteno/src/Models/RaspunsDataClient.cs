namespace zalteno.Models
{
    /// <summary>
    /// Reply to a client check; only whether it parses is used, so it has no fields.
    /// </summary>
    public class RaspunsDataClient
    {
    }
}
