// Stand-in for the store of Form1's hidden strings: it decodes nothing, holds none
// of the real texts and returns a placeholder that names the offset.
namespace Licensing.Verification
{
    public static class LicenseVerifier
    {
        public static object ReadStringAt(int offset)
        {
            return "String" + offset;
        }
    }
}
