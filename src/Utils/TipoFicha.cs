namespace CaldaRio.App.Utils
{
    public enum TipoFicha
    {
        /// <summary>
        /// One ticket per unit or one for the order (modo ambulante), with or without the production copy.
        /// </summary>
        País,
        /// <summary>
        /// One itemised receipt.
        /// </summary>
        Aeroporto
    }
}
