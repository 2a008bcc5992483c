namespace zalteno.Models
{
    /// <summary>
    /// A document numbering series (adm_serii row): prefix, current number and document type.
    /// </summary>
    public class AdmSerii
    {
        public int idserie { get; set; }
        public string serie { get; set; }
        public string curentserie { get; set; }
        public string tip { get; set; }
    }
}
