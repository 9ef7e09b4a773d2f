/*
 * Checks how texts are looked up across the resource layer. MultiLangString falls back from the
 * exact culture to a related culture, then to English, then to the first entry. Multi-language
 * strings also have a JSON form. Bound parameters are formatted under the culture being read. Two
 * resource managers find texts by key, culture and context. NewResManager and ResManager are used
 * through their Instance members, and their context and current culture belong to the whole
 * process. For that reason, the tests that change them restore them in finally blocks. The last
 * test writes a .resources file into a lang folder under the working directory and then reads it
 * back through ResManager.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using Core.Resources;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// One class, so that the tests that change the process-wide culture and context run one
    /// after another.
    /// </summary>
    public class ResourcesTests
    {
        private static readonly CultureInfo German = new CultureInfo("de-DE");
        /// <summary>
        /// No string built here has a Japanese entry, so lookups with this culture exercise the
        /// fallback paths and the null returns.
        /// </summary>
        private static readonly CultureInfo Japanese = new CultureInfo("ja-JP");

        [Fact]
        public void GetTextFindsRelatedCulturesThenEnglishThenTheFirstEntry()
        {
            MultiLangString text = MultiLangString.Builder()
                .Add("de-DE", "Hallo").Add("fr", "Bonjour").Add("en-GB", "Hello").Create();

            Assert.Equal("Hallo", text.GetText(German));
            Assert.Equal("Hallo", text.GetText(new CultureInfo("de")));
            // There is no de-AT entry, yet the de-DE text comes back, so an entry of the same
            // language matches.
            Assert.Equal("Hallo", text.GetText(new CultureInfo("de-AT")));
            // fr-CA has no exact entry and is served by the neutral fr entry.
            Assert.Equal("Bonjour", text.GetText(new CultureInfo("fr-CA")));
            // Nothing relates to ja-JP, so the English en-GB text is chosen even though it was
            // added last.
            Assert.Equal("Hello", text.GetText(Japanese));
            Assert.Equal("Hello", text.GetEnglishText());
            // Unlike GetText, this call does not fall back to English or to the first entry; it
            // returns null.
            Assert.Null(text.GetTranslationIfExistsOrNull(Japanese));

            MultiLangString noEnglish = MultiLangString.Builder().Add("pl-PL", "Witaj").Add("cs", "Ahoj").Create();
            // With no English entry, the fallback lands on the first entry added, pl-PL.
            Assert.Equal("Witaj", noEnglish.GetText(Japanese));
        }

        [Fact]
        public void JsonFormParsesWritesBackInTheAskedOrderAndRefusesBadInput()
        {
            IMultiLangString parsed;
            Assert.True(JsonMultiLangStringFactory.TryParse(
                "[{\"lang\":\"de-DE\",\"text\":\"Hallo\"},{\"LANG\":\"en-GB\",\"text\":\"Hello\"}]", out parsed));
            Assert.Equal("Hallo", parsed.GetText(German));
            // Cultures are written in the order of the arguments, English first, not in the parsed
            // order, and keys come out as lowercase lang.
            Assert.Equal("[{\"lang\":\"en-GB\",\"text\":\"Hello\"},{\"lang\":\"de-DE\",\"text\":\"Hallo\"}]",
                JsonMultiLangStringFactory.ToJsonOrDefaultString(parsed, EnglishResources.Culture, German));

            // Truncated JSON, an unknown culture name and an empty array each make TryParse return
            // false.
            Assert.False(JsonMultiLangStringFactory.TryParse("[{\"lang\":\"de-DE\",", out parsed));
            Assert.False(JsonMultiLangStringFactory.TryParse("[{\"lang\":\"no such culture!\",\"text\":\"x\"}]", out parsed));
            Assert.False(JsonMultiLangStringFactory.TryParse("[]", out parsed));
            // Text that is not JSON becomes a string that returns it unchanged.
            Assert.Equal("plain text", JsonMultiLangStringFactory.ParseOrDefault("plain text").GetText(German));
        }

        [Fact]
        public void BoundParametersFollowTheCultureAndSafeBindingFillsMissingValues()
        {
            MultiLangString price = MultiLangString.Builder()
                .Add("de-DE", "Preis: {0:N2} je {1}").Add("en-GB", "Price: {0:N2} per {1}").Create();
            MultiLangString unit = MultiLangString.Builder().Add("de-DE", "Stück").Add("en-GB", "piece").Create();

            // The unit argument is itself a MultiLangString, so it is translated with the same
            // culture as the pattern.
            IMultiLangString bound = price.BindParameters(1234.5m, unit);
            // Under de-DE, N2 puts a dot between thousands and a comma before the decimals, so
            // 1234.5 becomes 1.234,50.
            Assert.Equal("Preis: 1.234,50 je Stück", bound.GetText(German));
            Assert.Equal("Price: 1,234.50 per piece", bound.GetText(EnglishResources.Culture));
            Assert.Equal("Preis: 1.234,50 je Stück", bound.GetTranslationIfExistsOrNull(German));

            var twoPlaces = new NonTranslatableString("{0}-{1}");
            // The safe binding leaves the missing {1} empty, while the plain binding throws
            // FormatException on the next line.
            Assert.Equal("a-", twoPlaces.BindSafelyParameters("a").GetText(German));
            Assert.Throws<FormatException>(() => twoPlaces.BindParameters("a").GetText(German));
        }

        [Fact]
        public void NewResManagerReadsTheCallersResourcesByCultureAndContext()
        {
            NewResManager manager = NewResManager.Instance;

            // Keys start with Core.Tests, under which this assembly's resources are found; a key
            // under another prefix throws ArgumentOutOfRangeException below.
            Assert.Equal("Hello Ann", manager.GetString(CultureInfo.InvariantCulture, "Core.Tests.Greeting", "Ann"));
            Assert.Equal("Hallo Ann", manager.GetString(German, "Core.Tests.Greeting", "Ann"));
            Assert.Equal("Hello Cy", manager.GetStringUnchecked(CultureInfo.InvariantCulture, "Core.Tests", "Greeting", "Cy"));

            string found;
            // The neutral de culture gets the German text and formats 1.5 with a comma.
            Assert.True(manager.TryGetString(out found, new CultureInfo("de"), "Core.Tests.Greeting", 1.5));
            Assert.Equal("Hallo 1,5", found);
            Assert.False(manager.TryGetString(out found, CultureInfo.InvariantCulture, "Core.Tests.Missing"));
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetString(CultureInfo.InvariantCulture, "Other.Assembly.Greeting"));

            try
            {
                // Context Dialog selects another text for the same key; an empty context gives the
                // plain one back.
                manager.SetContext("Dialog");
                Assert.Equal("Store", manager.GetString(CultureInfo.InvariantCulture, "Core.Tests.Save"));
                manager.SetContext(string.Empty);
                Assert.Equal("Save", manager.GetString(CultureInfo.InvariantCulture, "Core.Tests.Save"));

                // From here on, the overloads without a culture argument use German.
                manager.ChangeCurrentCulture(German);
                Assert.Equal("Hallo Dee", manager.GetString("Core.Tests.Greeting", "Dee"));
                Assert.True(manager.TryGetString(out found, "Core.Tests.Greeting", 2.5));
                Assert.Equal("Hallo 2,5", found);
                var title = new ResString("Core.Tests.Title");
                // ResId keeps only the part of the key after the Core.Tests prefix.
                Assert.Equal("Title", title.ResId);
                Assert.Equal("Titel", title.GetText());
                Assert.Equal("Titel", title.GetTranslationIfExistsOrNull(new CultureInfo("de-AT")));
                Assert.Null(title.GetTranslationIfExistsOrNull(Japanese));
            }
            finally
            {
                // Both settings are process-wide, so they are reset even when an assertion fails.
                manager.SetContext(string.Empty);
                manager.ChangeCurrentCulture(null);
            }
        }

        [Fact]
        public void ResManagerReadsTheResourcesFileInTheLangFolder()
        {
            // The test's name ties this location to the ResManager lookup: a lang folder under the
            // working directory, holding Core.Tests.resources.
            string folder = Path.Combine(Directory.GetCurrentDirectory(), "lang");
            Directory.CreateDirectory(folder);
            // Disposing the writer writes the file, and that must finish before ResManager reads
            // it.
            using (var writer = new ResourceWriter(Path.Combine(folder, "Core.Tests.resources")))
            {
                writer.AddResource("Core.Tests.Fruit", "Apple {0}");
                // One value holds several texts split by the same character; the context decides
                // which one comes back.
                writer.AddResource("Core.Tests.Menu", "\uABC0Plain\uABC0menu\uABC0Fancy");
            }

            Assert.Equal("Apple pie", ResManager.Instance.GetString("Core.Tests.Fruit", "pie"));
            try
            {
                ResManager.Instance.SetContext("MENU");
                // With context MENU the key yields Fancy; after the reset below, the same key
                // yields Plain.
                Assert.Equal("Fancy", ResManager.Instance.GetString("Core.Tests.Menu"));
            }
            finally
            {
                ResManager.Instance.SetContext(string.Empty);
            }
            Assert.Equal("Plain", ResManager.Instance.GetString("Core.Tests.Menu"));
        }
    }
}
