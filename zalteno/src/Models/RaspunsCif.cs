namespace zalteno.Models
{
    /// <summary>
    /// Reply of the CIF lookup service: an error flag and the company data.
    /// </summary>
    public class RaspunsCif
    {
        public bool eroare { get; set; }
        public CifClient data { get; set; }
    }
}
