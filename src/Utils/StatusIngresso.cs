/*
 * Ticket check outcomes, numbered 0 to 3 in declared order, starting with VALIDO.
 */
namespace CaldaRio.Utils
{
    public enum StatusIngresso
    {
        VALIDO,
        JA_UTILIZADO,
        NAO_ENCONTRADO,
        DESABILITADO
    }
}
