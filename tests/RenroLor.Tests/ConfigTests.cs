/*
 * Writes a sample config with a version header, comments, two categories and a list to a temporary
 * file, parses it with ConfigManager and edits it through VelroraConfigViewModel, which is built
 * from the parsed file and the manager's meta. The tests check three things: saving changes only
 * the edited values, a number outside the meta's range fails both validation and commit, and a
 * manager whose version lies outside the meta's range gets no meta.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RenroLor.Logics.Configs;
using RenroLor.ViewModels;
using Xunit;

namespace RenroLor.Tests
{
    public class ConfigTests : IDisposable
    {
        private const string Config = @"# Configuration file

~CONFIG_VERSION: 5.0

general {
    # Shown to a player who joins.
    S:welcomeMessage=Hello

    B:allowCapture=true

    I:maxLevel=100

    I:difficulty=1

    # Not in the meta.
    I:other=3
}

spawning {
    D:spawnRate=1.5

    S:blockedDimensions <
        -1
        1
     >
}
";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes its own file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "velrora-" + Guid.NewGuid() + ".cfg");

        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public ConfigTests()
        {
            File.WriteAllText(path, Config);
            // The config file's numbers use a dot on a machine whose decimal separator is a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        }

        /// <summary>
        /// CurrentCulture was changed for the whole thread, so it is set back to the culture saved
        /// at construction.
        /// </summary>
        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
        }

        private VelroraConfigViewModel Open(ConfigManager manager)
        {
            // The view model takes category descriptions and item labels from the meta: general
            // gets a description from it, while spawning gets none.
            return new VelroraConfigViewModel(manager.Parse(path), manager.LoadConfigMeta());
        }

        [Fact]
        public void EditedValuesAreSavedAndOtherLinesKept()
        {
            var manager = new ConfigManager("5.0.0");
            var parsed = manager.Parse(path);
            Assert.Equal("5.0", parsed.Version);
            Assert.Equal("Shown to a player who joins.", parsed.Categories[0].Items[0].Description);

            var viewModel = Open(manager);
            var general = viewModel.Categories.Single(c => c.Id == "general");
            var spawning = viewModel.Categories.Single(c => c.Id == "spawning");
            Assert.Equal("How the mod behaves in every world.", general.Description);
            Assert.Null(spawning.Description);
            general.Items[0].ValueString = "Welcome";
            general.Items[1].ValueBoolean = false;
            general.Items[2].ValueNumber = 50;
            // The expected text below has difficulty=2, so choosing the third allowed value must
            // write 2.
            general.Items[3].SelectedValue = general.Items[3].AllowedValues[2];
            Assert.Equal(1.5, spawning.Items[0].ValueNumber);
            spawning.Items[0].ValueNumber = 2.5;
            var list = spawning.Items[1];
            list.ValueListString[1].Remove();
            list.ValueListString.Add(new VelroraConfigStringValueViewModel(list) { Value = "7" });

            manager.Save(path, viewModel.CommitChanges());

            // The expected file is the original text with only the edited values replaced. The
            // list goes from -1, 1 to -1, 7: the line with -1 does not match because a minus sign
            // stands before its 1. Both line-ending forms are replaced, and the comparison turns
            // CRLF into LF.
            string expected = Config.Replace("=Hello", "=Welcome").Replace("=true", "=false").Replace("=100", "=50")
                .Replace("difficulty=1", "difficulty=2").Replace("=1.5", "=2.5").Replace("        1\r\n", "        7\r\n").Replace("        1\n", "        7\n");
            Assert.Equal(expected.Replace("\r\n", "\n"), File.ReadAllText(path).Replace("\r\n", "\n"));
        }

        [Fact]
        public void NumberOutsideTheMetaRangeIsRefused()
        {
            var viewModel = Open(new ConfigManager("5.0.0"));
            viewModel.Categories[0].Items[2].ValueNumber = 500;
            // 500 is above the meta's limit for maxLevel, so Validate names that item by its meta
            // label; 100, the file's own value, passes.
            Assert.Equal(new[] { "Maximum level" }, viewModel.Validate());
            Assert.Throws<ArgumentOutOfRangeException>(() => viewModel.CommitChanges());

            viewModel.Categories[0].Items[2].ValueNumber = 100;
            Assert.Empty(viewModel.Validate());
        }

        [Fact]
        public void VersionOutsideTheMetaRangeGetsNoMeta()
        {
            // No meta is found for a version such as 100.0.0, so LoadConfigMeta returns null.
            Assert.Null(new ConfigManager("100.0.0").LoadConfigMeta());
        }
    }
}
