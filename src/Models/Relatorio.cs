/*
 * Plain report holder. It has operator and menu names, and counts and money totals for sales and
 * courtesies, each split into kept and cancelled. Itens holds one entry per product line.
 */
using System.Collections.Generic;

namespace CaldaRio.App.Models
{
    /// <summary>
    /// The local cash report that RelatorioLocal shows.
    /// </summary>
    public class Relatorio
    {
        public string Operador { get; set; }
        public string Cardapio { get; set; }
        public int VendasQnt { get; set; }
        public int CortesiasQnt { get; set; }
        public int CancelamentoVendasQnt { get; set; }
        public int CancelamentoCortesiasQnt { get; set; }
        public decimal TotalVendas { get; set; }
        public decimal TotalCortesias { get; set; }
        public decimal TotalVendasCanceladas { get; set; }
        public decimal TotalCortesiasCanceladas { get; set; }
        /// <summary>
        /// Starts as an empty list, so a report with no items can be iterated without a null check.
        /// </summary>
        public List<Item> Itens { get; set; } = new List<Item>();

        public class Item
        {
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public int Quantidade { get; set; }
            public decimal PrecoTotal { get; set; }
        }
    }
}
