/*
 * Sends a ticket code with the operator and device ids. The reply gives one StatusIngresso plus
 * the ticket's number and sector.
 */
namespace CaldaRio.Utils.Models
{
    public class ValidarIngressoRequest
    {
        public int OperadorId { get; set; }
        public string DispositivoId { get; set; }
        public string Codigo { get; set; }
    }

    public class ValidarIngressoResponse
    {
        public StatusIngresso Status { get; set; }
        public string Numero { get; set; }
        public string Setor { get; set; }
    }
}
