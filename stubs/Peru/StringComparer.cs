// Stand-in for the Peru library (file-system and utility framework): string sorting; see README.md.
using System.Globalization;

namespace Peru
{
    public class StringComparer
    {
        public enum DefaultStringComparer
        {
            ALPHANUMERIC,
            NUMERIC
        }

        private readonly DefaultStringComparer type;

        private StringComparer(DefaultStringComparer type)
        {
            this.type = type;
        }

        public static StringComparer CreateStringComparer(DefaultStringComparer type)
        {
            return new StringComparer(type);
        }

        /// <summary>ALPHANUMERIC: case-insensitive text order; NUMERIC: digit runs compare by their number ("a2" before "a10")</summary>
        public int CompareStrings(string a, string b)
        {
            CompareInfo compare = CultureInfo.CurrentCulture.CompareInfo;
            if (type == DefaultStringComparer.ALPHANUMERIC)
                return compare.Compare(a, b, CompareOptions.IgnoreCase);

            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
                    int result = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (result != 0)
                        return result;
                }
                else
                {
                    int result = compare.Compare(a, i, 1, b, j, 1, CompareOptions.IgnoreCase);
                    if (result != 0)
                        return result;
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
