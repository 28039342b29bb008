namespace CaldaRio.Utils
{
    /// <summary>Stored and sent as its number.</summary>
    public enum FormaPagamento
    {
        Dinheiro = 0,
        Debito = 1,
        Credito = 2,
        Cortesia = 3,
        Postergado = 4
    }
}
