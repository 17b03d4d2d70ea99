namespace OrderProcess
{
    /// <summary>
    /// Bar patterns for LargeBarcode, drawn from Code39's encoding: each narrow element becomes
    /// 't' and each wide one 'w'.
    /// </summary>
    public class Barcodes
    {
        public enum YesNoEnum
        {
            Yes,
            No
        }

        public enum BarcodeEnum
        {
            Code39
        }

        public YesNoEnum CheckDigit { get; set; }
        public BarcodeEnum BarcodeType { get; set; }
        public string Data { get; set; }
        public string EncodedData { get; private set; }

        public void encode()
        {
            string bars = new Code39().encode(Data, CheckDigit == YesNoEnum.Yes ? 1 : 0);
            EncodedData = bars.Replace('0', 't').Replace('1', 'w');
        }
    }
}
