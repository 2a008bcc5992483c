namespace zalteno.Models
{
    /// <summary>
    /// A VAT rate or payment type read from the fiscal printer.
    /// </summary>
    public class TvaList
    {
        public int Uid { get; set; }
        public string Den { get; set; }
        public string Indice { get; set; }
        public double Val { get; set; }
        public bool Enabled { get; set; }
    }
}
