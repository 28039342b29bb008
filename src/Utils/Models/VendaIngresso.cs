/*
 * Request to sell Qnt tickets of one type, with the payment kind as a plain int and an optional
 * manager id. The reply carries a code, a number and the sale time.
 */
using System;

namespace CaldaRio.Utils.Models
{
    public class VendaIngressoRequest
    {
        public int IngressoId { get; set; }
        public int Qnt { get; set; }
        public int OperadorId { get; set; }
        public string DispositivoId { get; set; }
        public int? GerenteId { get; set; }
        public int FormaPagamento { get; set; }
    }

    public class VendaIngressoResponse
    {
        public string Codigo { get; set; }
        public string Numero { get; set; }
        public DateTime DataVenda { get; set; }
    }
}
