namespace zalteno.Models
{
    /// <summary>
    /// Settings of one device, an adm_echipamente row (scale, printer, fiscal printer).
    /// </summary>
    public class AdmPeriferic
    {
        public int id { get; set; }
        public string tip { get; set; }
        public string model { get; set; }
        public string conex { get; set; }
        public string port { get; set; }
        public int viteza { get; set; }
        public string modlucru { get; set; }
        public string ipcasa { get; set; }
        public int portconex { get; set; }
        public string portblue { get; set; }
        public string parola { get; set; }
    }
}
