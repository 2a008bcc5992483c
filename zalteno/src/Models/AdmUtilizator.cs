namespace zalteno.Models
{
    /// <summary>
    /// The user being edited on the user settings page (adm_utilizatori row).
    /// </summary>
    public class AdmUtilizator
    {
        public int id { get; set; }
        public string nume { get; set; }
        public string prenume { get; set; }
        public string act_serie { get; set; }
        public string act_nr { get; set; }
        public string act_elib { get; set; }
        public string act_data { get; set; }
        public string telefon { get; set; }
        public string level { get; set; }
        public int ban { get; set; }
    }
}
