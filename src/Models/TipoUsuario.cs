/*
 * User kinds, numbered in declared order from Cliente at 0 to ConferenciaIngresso at 4.
 */
namespace CaldaRio.App.Models
{
    public enum TipoUsuario
    {
        Cliente,
        Balcao,
        Operacional,
        PDVIngresso,
        ConferenciaIngresso
    }
}
