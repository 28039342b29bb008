/*
 * One sale row in SQLite with an auto-increment Id. It has a count, a total, the payment kind as
 * an int, fields named like the ambulante and production settings, device and operator ids, an
 * optional manager id and an Enviado flag. Its VendaProduto lines are Ignore and link back through
 * their VendaId.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace CaldaRio.App.Models
{
    public class Venda
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime DataVenda { get; set; }
        public int Quantidade { get; set; }
        public decimal PrecoTotal { get; set; }
        public int FormaPagamento { get; set; }
        public bool AtivarModoAmbulante { get; set; }
        public bool AtivarSenhaProducao { get; set; }
        public string LetraProducao { get; set; }
        public int SenhaProducao { get; set; }
        public string DispositivoId { get; set; }
        public int OperadorId { get; set; }
        public int? GerenteId { get; set; }
        public bool Enviado { get; set; }

        [Ignore]
        public List<VendaProduto> VendaProduto { get; set; }
    }
}
