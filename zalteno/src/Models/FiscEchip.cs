namespace zalteno.Models
{
    /// <summary>
    /// Settings of the fiscal device: the adm_echipamente row with isfisc=1 (fields of AdmPeriferic).
    /// </summary>
    public class FiscEchip : AdmPeriferic
    {
    }
}
