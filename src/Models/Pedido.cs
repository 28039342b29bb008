/*
 * One order line, held in memory and not marked for SQLite. Setting Quantidade raises
 * PropertyChanged so bound views update. Dispose only removes the subscribers.
 */
using System;
using System.ComponentModel;

namespace CaldaRio.App.Models
{
    /// <summary>
    /// One line of the open order: a product and how many units of it.
    /// </summary>
    public class Pedido : INotifyPropertyChanged, IDisposable
    {
        int quantidade;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public int IdSQL { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public decimal Preco { get; set; }

        public int Quantidade
        {
            get => quantidade;
            set
            {
                quantidade = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantidade)));
            }
        }

        public void Dispose()
        {
            // Dropping every subscriber keeps a discarded line from holding references to the
            // views bound to it.
            PropertyChanged = null;
        }
    }
}
