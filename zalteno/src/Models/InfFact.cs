namespace zalteno.Models
{
    /// <summary>
    /// Partner address stored as JSON in reg_miscari.inffact.
    /// </summary>
    public class InfFact
    {
        public string adresa { get; set; }
        public string oras { get; set; }
        public string judet { get; set; }
    }
}
