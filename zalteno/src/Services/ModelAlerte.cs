/*
 * Plain data holder for one alert: an id, message, icon and colour strings, and a close flag, each
 * with a non-null default.
 */
namespace zalteno.Services
{
    public class ModelAlerte
    {
        public int Uid { get; set; }
        public string MesajAlerta { get; set; } = "";
        public string IconAlerta { get; set; } = "\uf058";
        public string BackAlerta { get; set; } = "SeaGreen";
        public string UseAlerta { get; set; } = "";
        public bool AlertClose { get; set; } = true;
    }
}
