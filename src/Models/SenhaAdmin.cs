using SQLite;

namespace CaldaRio.App.Models
{
    public class SenhaAdmin
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Senha { get; set; }
        /// <summary>
        /// 2 opens Cancelamento, 3 is the manager's.
        /// </summary>
        public int Tipo { get; set; }
    }
}
