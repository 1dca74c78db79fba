// Stand-in for the product's key library, which is not part of this source. It verifies no key:
// every key reads as not valid, so the General Settings page keeps refusing a typed key.
namespace ObsaDex.LicenseService
{
    public class ProductKey
    {
        public ProductKey(string key)
        {
        }

        /// <summary>
        /// Always false: this stand-in cannot verify a key.
        /// </summary>
        public bool IsValid
        {
            get { return false; }
        }

        /// <summary>
        /// Null: nothing is read from an unverified key.
        /// </summary>
        public string Product
        {
            get { return null; }
        }

        public string Version
        {
            get { return null; }
        }
    }
}
