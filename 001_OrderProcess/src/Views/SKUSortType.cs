namespace OrderProcess.Views
{
    /// <summary>
    /// How SKUComparer orders SKUs.
    /// </summary>
    public enum SKUSortType
    {
        /// <summary>
        /// By the text before the first dash.
        /// </summary>
        Prefix,
        /// <summary>
        /// By the number after the last dash.
        /// </summary>
        Suffix,
        /// <summary>
        /// The SKU's first word, up to the dash: the same order as Prefix.
        /// </summary>
        Word = Prefix
    }
}
