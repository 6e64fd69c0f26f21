/*
 * A sale that goes back in a licence request when the user chooses it.
 */
namespace InstInterface
{
    public class Sale
    {
        public string Id { get; set; }
        public bool NeedActivate { get; set; }
    }
}
