namespace zalteno.Models
{
    /// <summary>
    /// Reply of the licence service carrying the licence key.
    /// </summary>
    public class LicentaRaspuns
    {
        public string licenseKey { get; set; }
    }
}
