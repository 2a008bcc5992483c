/*
 * Carries one receipt line between the database and the receipt list as plain auto-properties with
 * no logic, so an unset flag such as IsEnabled or IsPrint starts false.
 */
namespace zalteno.Models
{
    /// <summary>
    /// One article line of a receipt (pos_bon_art row) with the texts the receipt list shows.
    /// </summary>
    public class ArticoleBon
    {
        public int IdArtBon { get; set; }
        public string DenumireArt { get; set; }
        public string UmArt { get; set; }
        public string ImgArt { get; set; }
        public double PretArt { get; set; }
        public double CantArt { get; set; }
        public double TvaArt { get; set; }
        public int TipDiscArt { get; set; }
        public double DiscArt { get; set; }
        public double DiscVal { get; set; }
        /// <summary>
        /// Valtotal is stored, not derived from PretArt, CantArt or DiscVal, so changing those does
        /// not update it.
        /// </summary>
        public double Valtotal { get; set; }
        public bool VoidArt { get; set; }
        public bool IsPrint { get; set; }
        public bool IsDisc { get; set; }
        public bool IsEnabled { get; set; }
        public string InfoTxt { get; set; }
        public string TotalTxt { get; set; }
        public string ExtraTxtInf { get; set; }
        public string ExtraTxtTot { get; set; }
    }
}
