/*
 * Lists five alert kinds: Info, Succes, Warning, Error and Danger.
 */
namespace zalteno.Services
{
    public enum TipuriAlert
    {
        Info,
        Succes,
        Warning,
        Error,
        Danger
    }
}
