/*
 * Printer row whose Id key is assigned, not auto-incremented.
 */
using SQLite;

namespace CaldaRio.App.Models
{
    public class Impressora
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Nome { get; set; }
        public string MAC { get; set; }
    }
}
