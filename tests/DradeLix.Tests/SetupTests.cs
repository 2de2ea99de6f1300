/*
 * Checks that a test's setup parameters survive saving and loading in four cases: a new setup with
 * its pre-test question and chosen result, an edit that writes new rows only for the changed
 * parts, a setup copied from a template, and an export into a separate file. Helpers from
 * ProgramDatabase create each named database, add tests, fetch rows and run members named by
 * string. Each case reads back by loading the LoadTestSetupParams row into a fresh setup object
 * and comparing it with the one saved.
 */
using System.Linq;
using AltaRo.Common;
using AltaRo.Framework;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using ForceTestResults;
using RALMEFEN.Jallatix.Devices;
using StandardUnits;
using Xunit;
using static DradeLix.Tests.ProgramDatabase;

namespace DradeLix.Tests
{
    public class SetupTests
    {
        /// <summary>A tension test's setup over the gauge test, as Test.NewTestSetup makes it.</summary>
        private static TestSetupParams NewSetup() => new TestSetupParams(new Df3Test(Sources) { TcmMode = EDirection.Negative }, Sources);

        /// <summary>
        /// Loads the test's only setup row into setup, or into a new tension setup when none is
        /// given. Single throws when the test has more than one setup row.
        /// </summary>
        private static TestSetupParams Load(ForceTestDataSource dataSource, int testId, TestSetupParams setup = null)
        {
            // Leaving the object to the caller lets the export test pass a PeelTestSetupParams, so
            // the comparison also covers its specimen width.
            setup ??= NewSetup();
            setup.Load(Rows(dataSource, "LoadTestSetupParams", (long)testId).Single(), dataSource);
            return setup;
        }

        [Fact]
        public void ANewTest_IsSavedWithItsSetup_AndReadBack()
        {
            const string name = "DradeLix.Tests-setup";
            var dataSource = Create(name);
            var testId = AddTest(name, "Pull", false);
            var setup = NewSetup();
            setup.StartLimit.IsEnabled = true;
            setup.StartLimit.LimitValue.Value = 2;
            setup.StopLimit.IsEnabled = true;
            setup.StopLimit.LimitValue.Value = 40;
            setup.BreakDetector.IsEnabled = true;
            setup.BreakDetector.Threshold.Value = 10;
            setup.BreakDetector.ChangeValue.Value = 30;
            setup.AutoZero.ZeroOption = EAutoZero.Force;
            setup.DataRate = 50;
            setup.Filter.Value = 12;
            setup.AutoReturn = true;
            var question = new PreTestQuestion("Operator?");
            var results = new ForceResultManager().ResultManager;
            // Waits up to 10 seconds until the result list is non-null and non-empty, because
            // First below throws on an empty list.
            System.Threading.SpinWait.SpinUntil(() => results.GetResults()?.Any() == true, 10000);
            var result = results.GetResults().Values.First();

            // With no previous setup, every part is written. The final false marks this as an
            // ordinary save rather than an export.
            setup.Save(dataSource, null, testId, false);
            Call(question, "Save", dataSource, testId);
            Call(dataSource, "SaveSelectedResults", result.Id, result.Name, null, testId);

            var read = Load(dataSource, testId);
            // Equals compares the whole setup, and the next lines also pin the values that were
            // set: 2, 40, 10 and 30 in the order start limit, stop limit, break threshold and
            // change value.
            Assert.True(read.Equals(setup));
            Assert.Equal(new[] { 2.0, 40, 10, 30 }, new[] { read.StartLimit.LimitValue, read.StopLimit.LimitValue, read.BreakDetector.Threshold, read.BreakDetector.ChangeValue }.Select(p => p.Value));
            Assert.Equal(new[] { 50, 12 }, new[] { read.DataRate, read.Filter.Value });
            Assert.Equal(EAutoZero.Force, read.AutoZero.ZeroOption);
            var readQuestion = new PreTestQuestion();
            Call(readQuestion, "Load", Rows(dataSource, "LoadPretestQuestions", testId).Single());
            Assert.True(readQuestion.Equals(question));
            // The GUID column holds the chosen result's Id as text.
            Assert.Equal(result.Id.ToString(), Rows(dataSource, "GetSelectedResults", testId).Single()["GUID"]);
            dataSource.CloseConnection();
        }

        // A run after an edit saves a new setup row, with new rows only for the parts edited.
        [Fact]
        public void AnEditedSetup_SavesOnlyWhatChanged()
        {
            const string name = "DradeLix.Tests-edit";
            var dataSource = Create(name);
            var testId = AddTest(name, "Pull", false);
            var setup = NewSetup();
            setup.Save(dataSource, null, testId, false);

            // The copy is edited and saved against the original, so unchanged parts can keep their
            // rows.
            var edited = setup.Copy();
            edited.StopLimit.IsEnabled = true;
            edited.DataRate = 100;
            edited.Save(dataSource, setup, testId, false);

            // The edited setup gets a new setup row. Its unchanged start limit keeps its ID, and
            // its edited stop limit gets a new one.
            Assert.NotEqual(setup.TestSetupParamID, edited.TestSetupParamID);
            Assert.Equal(setup.StartLimit.ID, edited.StartLimit.ID);
            Assert.NotEqual(setup.StopLimit.ID, edited.StopLimit.ID);
            // The test now has two setup rows, the original and the edited one.
            Assert.Equal(2, Rows(dataSource, "LoadTestSetupParams", (long)testId).Length);
            dataSource.CloseConnection();
        }

        // CreateTestFromTemplate: the template's setup is cloned (Test.CopyFrom) and saved under
        // the new test as new rows (SaveModifiedTestSetup with isExport).
        [Fact]
        public void ATestCreatedFromATemplate_HasTheTemplatesSetup()
        {
            const string name = "DradeLix.Tests-template";
            var dataSource = Create(name);
            var template = new TestSetup(new DradeLixFactory().SupportedTests[0], new Df3Test(Sources), Sources);
            template.GeneralInfo.Icon = new byte[0];
            template.TestSetupParams.StopLimit.IsEnabled = true;
            template.TestSetupParams.StopLimit.LimitValue.Value = 25;
            var templateId = AddTest(name, "Template", true);
            template.TestSetupParams.Save(dataSource, null, templateId, false);

            // The clone is saved with isExport true, so its parts get new rows under the new test.
            // The template's own stop limit ID stays unchanged.
            var fromTemplate = (ITestSetup)template.Clone();
            var testId = AddTest(name, "From template", false);
            fromTemplate.TestSetupParams.Save(dataSource, null, testId, true);

            var read = Load(dataSource, testId);
            Assert.True(read.Equals(template.TestSetupParams));
            Assert.NotEqual(template.TestSetupParams.StopLimit.ID, read.StopLimit.ID);
            Assert.Equal(template.TestSetupParams.StopLimit.ID, Load(dataSource, templateId).StopLimit.ID);
            // Tests are listed in the order they were added: the template (1) and then the test
            // made from it (0).
            Assert.Equal(new[] { "1", "0" }, Rows(dataSource, "LoadTests").Select(p => p["IsTemplate"].ToString()));
            dataSource.CloseConnection();
        }

        // ExportSetupToFile writes a copy of a peel test's setup, specimen width too, into a new
        // "<test>-<run>.ft" file; a second export replaces the file.
        [Fact]
        public void AnExportedSetup_IsInTheFtFile()
        {
            const string name = "DradeLix.Tests-source", file = "DradeLix.Tests-Peel-";
            var dataSource = Create(name);
            var setup = new PeelTestSetupParams(new Df3Test(Sources), Sources) { IsVariableSpecimenWidth = true };
            setup.SpecimenWidth.Value = 25;
            setup.StopLimit.IsEnabled = true;
            setup.StopLimit.LimitValue.Value = 30;
            setup.Save(dataSource, null, AddTest(name, "Pull", false), false);
            var savedId = setup.TestSetupParamID;

            // Each pass exports into the same file name. Assert.Single on LoadTests afterwards
            // shows that the second export replaces the first, and exportedId keeps the last
            // test's id.
            int exportedId = 0;
            for (int i = 0; i < 2; i++)
            {
                var ftSource = new ForceTestDataSource(file);
                ftSource.SetConnection(false);
                exportedId = AddTest(file, "Pull", false);
                setup.Save(ftSource, null, exportedId, true);
                ftSource.CloseConnection();
            }

            // Exporting leaves the source setup's own TestSetupParamID as it was after the first
            // save.
            Assert.Equal(savedId, setup.TestSetupParamID);
            dataSource.CloseConnection();
            // The data source is reopened on the exported file to read the copy back.
            dataSource.SetConnection(PathOf(file));
            Assert.Single(Rows(dataSource, "LoadTests"));
            Assert.True(Load(dataSource, exportedId, new PeelTestSetupParams(new Df3Test(Sources), Sources)).Equals(setup));
            dataSource.CloseConnection();
        }
    }
}
