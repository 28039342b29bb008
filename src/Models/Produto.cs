/*
 * Product row in SQLite, keyed by a local IdSQL next to its Id. It points at its category through
 * both CategoriaId and CategoriaIdSQL. Quantidade is Ignore, so it is kept only in memory, and
 * each set raises PropertyChanged so a bound card refreshes.
 */
using System.ComponentModel;
using SQLite;

namespace CaldaRio.App.Models
{
    public class Produto : INotifyPropertyChanged
    {
        int quantidade;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int IdSQL { get; set; }
        public int Id { get; set; }
        public int OperadorId { get; set; }
        public int CategoriaId { get; set; }
        public int CategoriaIdSQL { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public decimal Preco { get; set; }
        public string UrlImagem { get; set; }
        public bool PossuiSenha { get; set; }

        /// <summary>
        /// Taps on this product's card during the current visit; not stored.
        /// </summary>
        [Ignore]
        public int Quantidade
        {
            get => quantidade;
            set
            {
                quantidade = value;
                // Raised on every set, even when the new value equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantidade)));
            }
        }
    }
}
