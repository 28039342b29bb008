/*
 * Request and reply for a report by operator and date range. The reply holds four per-product
 * lists (sales, courtesies, cancelled and cancelled courtesies), money totals for each payment
 * kind and for each of those four groups, and a count for each group.
 */
using System;
using System.Collections.Generic;

namespace CaldaRio.Utils.Models
{
    public class RelatorioFichaRequest
    {
        public int OperadorId { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermino { get; set; }
    }

    /// <summary>
    /// The server's totals of the operator's sent sales in a range.
    /// </summary>
    public class RelatorioFichaResponse
    {
        public List<Item> ListaVendas { get; set; }
        public List<Item> ListaCortesias { get; set; }
        public List<Item> ListaCancelados { get; set; }
        public List<Item> ListaCortesiasCanceladas { get; set; }
        public decimal Dinheiro { get; set; }
        public decimal Debito { get; set; }
        public decimal Credito { get; set; }
        public decimal Vendas { get; set; }
        public decimal Cortesia { get; set; }
        public decimal Cancelado { get; set; }
        public decimal CortesiaCancelada { get; set; }
        public int QntVendas { get; set; }
        public int QntCortesias { get; set; }
        public int QntCancelados { get; set; }
        public int QntCortesiaCancelada { get; set; }

        /// <summary>
        /// Has the same four fields as Relatorio.Item, so a reply line can be copied field by field
        /// into the local report.
        /// </summary>
        public class Item
        {
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public int Quantidade { get; set; }
            public decimal PrecoTotal { get; set; }
        }
    }
}
