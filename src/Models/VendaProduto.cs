/*
 * Row for one sold unit, linked to its sale by VendaId and to the product by both its ids.
 * NomeCancelamento pads VendaId to four digits: sale 7 with Nome "Suco" gives "0007 Suco", and
 * 12345 stays "12345 Suco". Ignore keeps it and Venda out of the table.
 */
using SQLite;

namespace CaldaRio.App.Models
{
    /// <summary>
    /// One unit sold: a ticket. Status false marks it cancelled.
    /// </summary>
    public class VendaProduto
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public decimal Preco { get; set; }
        public bool Status { get; set; }
        public int ProdutoId { get; set; }
        public int ProdutoIdSQL { get; set; }
        public int VendaId { get; set; }
        public int? GerenteId { get; set; }

        [Ignore]
        public Venda Venda { get; set; }

        [Ignore]
        public string NomeCancelamento => $"{VendaId:0000} {Nome}";
    }
}
