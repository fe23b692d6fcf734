using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    public static class MacroMapHelper
    {
        public static string Replace(string srcText, IDictionary<string, string> tokenMap)
        {
            // Tokens mapped to null are dropped here, so their regions are left as they are.
            tokenMap = tokenMap.Where(i => null != i.Value).ToDictionary(i => i.Key, i => i.Value);
            // Decodes &lt; and &gt; only where they form part of a marker, so markers escaped by
            // XML or HTML still match.
            string srcval = srcText.Replace("/***&lt;", "/***<").Replace("&gt;***/", ">***/");
            var tokenMapGetStartEndGroupPatternOfToken = tokenMap.Keys.ToDictionary
            (
                    token => token,
                    token => new Regex(String.Format(
                    "(?<tagOpen>/\\*\\*\\*<{0}(?<macroParm>[\\s\\S]*?)>\\*\\*\\*/)(?<content>[\\s\\S]*?)(?<tagClose>/\\*\\*\\*</{0}(?<macroParm>[\\s\\S]*?)>\\*\\*\\*/)", token)
                    )
            );
            string result = srcval;
            foreach (var token in tokenMap.Keys) {
                Regex getStartEndGroupPatternOfToken = (Regex)tokenMapGetStartEndGroupPatternOfToken[token];
                var groupValueMap = new Dictionary<string, string>() { { "content", tokenMap[token] } };
                var allMacroOfToken = getStartEndGroupPatternOfToken.Matches(srcval).Cast<Match>();
                var macroMap = allMacroOfToken
                                .Where(m => {
                                    var macroParmGroup = m.Groups["macroParm"];
                                    if (macroParmGroup == null || macroParmGroup.Captures.Count == 0 || String.IsNullOrEmpty(macroParmGroup.Captures[0].Value)) return false;
                                    var macroParmCombine = macroParmGroup.Captures[0].Value.Split(new[]{"*"}, StringSplitOptions.RemoveEmptyEntries);
                                    return 0 < macroParmCombine.Length && (macroParmCombine[0] == "1");
                                });
                // One qualifying region is enough to add empty values for both markers to the
                // shared map, and that same map is passed for every region of this token.
                foreach (var m in macroMap.GroupBy(m => m.Groups["tagOpen"].Value).Select(g => g.First())) {
                    groupValueMap["tagOpen"] = ""; groupValueMap["tagClose"] = "";
                };
                result = EncodingHelper.ReplaceInGroup(result, getStartEndGroupPatternOfToken, groupValueMap);
            }
            return result;
        }

        public static string ReplaceConfigMacro(string configText, IDictionary<string, string> tokenMap)
        {
            string result = configText;
            result = Replace(result, tokenMap);
            return result;
        }
    }
}
