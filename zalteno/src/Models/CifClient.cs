namespace zalteno.Models
{
    /// <summary>
    /// Company data returned by the CIF lookup service; field names match its JSON.
    /// </summary>
    public class CifClient
    {
        public string cif { get; set; }
        public string denumire { get; set; }
        public string nr_reg_com { get; set; }
        public string judet { get; set; }
        public string oras { get; set; }
        public string adresa { get; set; }
        public string telefon { get; set; }
        public string tva { get; set; }
        public string tva_inc { get; set; }
    }
}
