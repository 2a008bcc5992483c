namespace zalteno.Models
{
    /// <summary>
    /// Server reply whose data is plain text: an error flag and a message or value.
    /// </summary>
    public class RaspunsSimplu
    {
        public bool eroare { get; set; }
        public string data { get; set; }
    }
}
