namespace InstInterface
{
    /// <summary>
    /// A licence the user can take for the product: its sale and its cost.
    /// </summary>
    public class SaleHardwareAccessibility
    {
        public Sale Sale { get; set; }
        public int Cost { get; set; }
    }
}
