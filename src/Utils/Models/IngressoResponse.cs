/*
 * Ticket type from the server: sector, note, price, an optional date and three flags named for
 * showing the date and printing an image and a QR code.
 */
using System;

namespace CaldaRio.Utils.Models
{
    public class IngressoResponse
    {
        public int Id { get; set; }
        public string Setor { get; set; }
        public string Observacao { get; set; }
        public decimal Preco { get; set; }
        public DateTime? Data { get; set; }
        public bool ExibirData { get; set; }
        public bool ImprimirImagem { get; set; }
        public bool ImprimirQrCode { get; set; }
    }
}
