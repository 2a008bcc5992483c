namespace zalteno.Models
{
    /// <summary>
    /// Server reply about a client: an error flag and data of any JSON shape.
    /// </summary>
    public class RaspunsClient
    {
        public bool eroare { get; set; }
        public object data { get; set; }
    }
}
