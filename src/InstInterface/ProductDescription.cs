/*
 * Four values that name the product and build its registry key and AppData folder.
 */
namespace InstInterface
{
    public class ProductDescription
    {
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Locale { get; set; }
        public string Version { get; set; }
    }
}
