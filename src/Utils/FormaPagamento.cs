namespace CaldaRio.Utils
{
    /// <summary>
    /// Stored and sent as its number: RelatorioLocal and Sangria read 0 to 3.
    /// </summary>
    public enum FormaPagamento
    {
        Dinheiro = 0,
        Debito = 1,
        Credito = 2,
        Cortesia = 3,
        Postergado = 4
    }
}
