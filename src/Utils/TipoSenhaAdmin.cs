/*
 * Its one member, CORTESIA, has the explicit value 3.
 */
namespace CaldaRio.App.Utils
{
    public enum TipoSenhaAdmin
    {
        CORTESIA = 3
    }
}
