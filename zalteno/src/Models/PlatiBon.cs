namespace zalteno.Models
{
    /// <summary>
    /// One payment posted on a receipt: the payment key and the amount.
    /// </summary>
    public class PlatiBon
    {
        public int Tip { get; set; }
        public double Valoare { get; set; }
    }
}
