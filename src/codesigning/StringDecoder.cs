/*
 * Flips the lowest bit of every character, so applying Decode twice returns the original string.
 */
using System.Text;

namespace Security.Rsa
{
    public static class StringDecoder
    {
        public static string Decode(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                sb.Append((char)(c ^ 1));
            }
            return sb.ToString();
        }
    }
}
