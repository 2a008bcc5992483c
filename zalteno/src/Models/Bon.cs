using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace zalteno.Models
{
    /// <summary>
    /// A receipt (pos_bonuri row) with its article lines and the payments posted on it.
    /// </summary>
    public class Bon
    {
        public int IdBon { get; set; }
        public DateTime DataBon { get; set; }
        public int Status { get; set; }
        public int NrZ { get; set; }
        public int NrBon { get; set; }
        public string CifClient { get; set; }
        public int IdLivrator { get; set; }
        public string Livrator { get; set; }
        public ObservableCollection<ArticoleBon> Articole { get; set; } = new ObservableCollection<ArticoleBon>();
        public List<PlatiBon> Plati { get; set; } = new List<PlatiBon>();
    }
}
