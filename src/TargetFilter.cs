using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// An include or exclude rule for targets: a pattern with * and ? wildcards, matched against the
    /// computer's names and addresses.
    /// </summary>
    public sealed class TargetFilter
    {
        public TargetFilter(bool isInclude, string pattern)
        {
            IsInclude = isInclude;
            Pattern = pattern;
        }

        public bool IsInclude { get; private set; }

        public string Pattern { get; private set; }

        public bool Matches(IPHostEntry hostEntry)
        {
            var regex = new Regex("^" + Regex.Escape(Pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            var names = new[] { hostEntry.HostName }.Concat(hostEntry.Aliases ?? new string[0]).Concat((hostEntry.AddressList ?? new IPAddress[0]).Select(item => item.ToString()));
            return names.Any(item => item != null && regex.IsMatch(item));
        }
    }
}
