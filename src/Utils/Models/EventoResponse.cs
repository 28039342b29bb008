/*
 * Event data as the server returns it: name, place, date, an image URL next to an Imagem string,
 * and three footer lines.
 */
using System;

namespace CaldaRio.Utils.Models
{
    public class EventoResponse
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Local { get; set; }
        public DateTime Data { get; set; }
        public string UrlImagem { get; set; }
        public string Imagem { get; set; }
        public string Rodape1 { get; set; }
        public string Rodape2 { get; set; }
        public string Rodape3 { get; set; }
    }
}
