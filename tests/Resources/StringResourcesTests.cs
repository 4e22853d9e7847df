/*
 * Checks that the Strings resource class has English and German text for each of its public static
 * string properties, with matching format placeholders. It also checks that switching
 * Strings.Culture changes what those properties return. Keys are found by reflection, so the check
 * follows the class without a hand-kept list.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Xunit;

namespace Tests.Resources
{
    public class StringResourcesTests
    {
        [Fact]
        public void EnglishAndGermanAnswerForEveryDeclaredKeyWithTheSamePlaceholders()
        {
            var keys = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();
            // If reflection found no keys, the loop below would pass with nothing checked; the
            // lower bound guards against that.
            Assert.True(keys.Count > 400);

            // The language menu switches Strings.Culture between these two; German must come from
            // its own satellite, not from the neutral fallback.
            ResourceSet english = Strings.ResourceManager.GetResourceSet(new CultureInfo("en-GB"), true, true);
            // With tryParents false, GetResourceSet returns null when no German set is found,
            // hence the NotNull check.
            ResourceSet german = Strings.ResourceManager.GetResourceSet(new CultureInfo("de"), true, false);
            Assert.NotNull(german);
            foreach (string key in keys)
            {
                string en = english.GetString(key);
                string de = german.GetString(key);
                Assert.False(string.IsNullOrEmpty(en), key);
                Assert.False(string.IsNullOrEmpty(de), key);
                Assert.Equal(Placeholders(en), Placeholders(de));
            }

            // Strings.Culture is static, so the previous value is restored even when an assertion
            // throws.
            CultureInfo saved = Strings.Culture;
            try
            {
                Strings.Culture = new CultureInfo("de-DE");
                Assert.Equal("Abbrechen", Strings.Generic_Cancel);
                Strings.Culture = new CultureInfo("en-GB");
                Assert.Equal("Cancel", Strings.Generic_Cancel);
                Assert.Equal("Sheet 2 of 3", string.Format(Strings.plcSheetNumberLabel, 2, 3));
            }
            finally
            {
                Strings.Culture = saved;
            }
        }

        private static string Placeholders(string value)
        {
            // Collects placeholders such as {0} or {1:N2}, dropping repeats and sorting them. For
            // example, "{1} of {0} {1}" becomes "{0},{1}", so the order of placeholders may differ
            // between languages.
            return string.Join(",", Regex.Matches(value, @"\{\d+[^}]*\}").Select(m => m.Value).Distinct().OrderBy(v => v));
        }
    }
}
