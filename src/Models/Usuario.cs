/*
 * Operator account as Settings stores it under Operador, one JSON key per property.
 */
namespace CaldaRio.App.Models
{
    public class Usuario
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        public string Nome { get; set; }
        public string DispositivoId { get; set; }
        public TipoUsuario Tipo { get; set; }
    }
}
