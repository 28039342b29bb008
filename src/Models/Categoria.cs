/*
 * Category row in SQLite. CardapioIdSQL holds the local IdSQL of its menu, and Ignore keeps
 * Produtos out of the table.
 */
using System.Collections.Generic;
using SQLite;

namespace CaldaRio.App.Models
{
    public class Categoria
    {
        [PrimaryKey, AutoIncrement]
        public int IdSQL { get; set; }
        public int Id { get; set; }
        public int OperadorId { get; set; }
        public int CardapioIdSQL { get; set; }
        public string Nome { get; set; }
        public string UrlImagem { get; set; }

        [Ignore]
        public List<Produto> Produtos { get; set; }
    }
}
