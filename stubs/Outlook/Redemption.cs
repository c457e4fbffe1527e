// Stand-in for Redemption's SafeContactItem: Redemption is a third-party COM library that no
// registry serves. It only holds the item that it is given.
namespace Redemption
{
    public class SafeContactItemClass
    {
        public object Item { get; set; }
    }
}
