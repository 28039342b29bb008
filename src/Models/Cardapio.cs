/*
 * Menu row stored in SQLite under its own auto-increment IdSQL, next to the separate Id value.
 * Categorias is marked Ignore, so it is not a column and has to be filled apart from the row.
 */
using System.Collections.Generic;
using SQLite;

namespace CaldaRio.App.Models
{
    public class Cardapio
    {
        [PrimaryKey, AutoIncrement]
        public int IdSQL { get; set; }
        public int Id { get; set; }
        public string Nome { get; set; }
        public string UrlImagem { get; set; }
        public string Rodape1 { get; set; }
        public string Rodape2 { get; set; }
        public string Rodape3 { get; set; }

        [Ignore]
        public List<Categoria> Categorias { get; set; }
    }
}
