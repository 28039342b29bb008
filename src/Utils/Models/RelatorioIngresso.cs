/*
 * Request for ticket sales by operator, event and date range. Each reply row gives a sector, a
 * note and a FormaPagamento enum value with a count and total, unlike VendaIngressoRequest, which
 * sends the payment as an int.
 */
using System;

namespace CaldaRio.Utils.Models
{
    public class RelatorioIngressoRequest
    {
        public int OperadorId { get; set; }
        public int EventoId { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermino { get; set; }
    }

    public class RelatorioIngressoResponse
    {
        public string Setor { get; set; }
        public string Observacao { get; set; }
        public FormaPagamento FormaPagamento { get; set; }
        public int Quantidade { get; set; }
        public decimal Total { get; set; }
    }
}
