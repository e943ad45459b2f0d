using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

namespace ReportingWindows.Tests
{
    public class ReportingWindowsTests
    {
        [Fact]
        public void TheApplyDialogReportsThePickedTargetAndCancelWhenClosed()
        {
            using (var form = new ApplyMasterData())
            {
                form.Show();
                // Find searches nested controls too, and throws unless exactly one control has the
                // name.
                Assert.Equal("Row", Find<Button>(form, "buttonRow").Text);
                Find<Button>(form, "buttonRow").PerformClick();
                Assert.Equal(ApplyMasterData.ApplyMasterDataChoice.Row, form.Choice);
            }

            using (var form = new ApplyMasterData())
            {
                form.Show();
                // Closing without a pick leaves the choice at Cancel.
                form.Close();
                Assert.Equal(ApplyMasterData.ApplyMasterDataChoice.Cancel, form.Choice);
            }
        }

        [Fact]
        public void TheElementChoiceValidatorAsksOrRefusesOnlyWhenNothingIsChosen()
        {
            // Neither item is selected yet, so every validator below runs its failure path.
            var unchosen = new[] { new TreeItem("Cash", 1), new TreeItem("Sales", 2) };
            var dialog = new RecordingDialogClient { OkAnswer = false };

            // With the last flag true, the validator refuses and shows the text as a plain
            // message.
            Assert.False(new AtLeastOneTreeItemChosenValidator(unchosen, dialog, "Pick one", false, true).Validate());
            Assert.Equal(new[] { "message: Pick one" }, dialog.Shown);

            // With the last flag false, it asks an OK/Cancel question and returns the answer,
            // since the recorder returns OkAnswer nowhere else.
            Assert.False(new AtLeastOneTreeItemChosenValidator(unchosen, dialog, "Pick one", false, false).Validate());
            dialog.OkAnswer = true;
            Assert.True(new AtLeastOneTreeItemChosenValidator(unchosen, dialog, "Pick one", false, false).Validate());

            unchosen[1].IsSelected = true;
            dialog.Shown.Clear();
            // Once any item is selected, the validator passes and shows nothing, whatever its
            // flags.
            Assert.True(new AtLeastOneTreeItemChosenValidator(unchosen, dialog, "Pick one", true, true).Validate());
            Assert.Empty(dialog.Shown);
        }

        [Fact]
        public void ElementSelectionOkClosesOnlyWhenEveryValidatorPasses()
        {
            var items = new[] { new TreeItem("Cash", 1) };
            var dialog = new RecordingDialogClient();
            var failing = new AtLeastOneTreeItemChosenValidator(items, dialog, "first", true, true);
            var second = new AtLeastOneTreeItemChosenValidator(items, dialog, "second", true, true);
            // Both validators fail on the same unselected items, so the single message proves the
            // second one never runs after the first fails.
            var viewModel = new ElementSelectionViewModel("Group", "Pick", items, true, new IValidator[] { failing, second });
            bool? closed = null;
            viewModel.Close += (sender, e) => closed = e.CloseResult;

            viewModel.OkCommand.Execute(null);
            // A failed validation raises no Close event.
            Assert.Null(closed);
            Assert.Equal(new[] { "message: first" }, dialog.Shown);

            items[0].IsSelected = true;
            viewModel.OkCommand.Execute(null);
            Assert.True(closed);
            // IsValidating is cleared once validation ends, even after a successful close.
            Assert.False(viewModel.IsValidating);
        }

        [Fact]
        public void SelectionPropertiesTakeOnlyTheCheckedChoiceAndTellChanges()
        {
            // A Row location allows suppression; a Cell location does not, and a Sheet location is
            // rejected in the constructor.
            var viewModel = new SelectionPropertiesViewModel(null, null, true, LocationType.Row);
            Assert.True(viewModel.HideRowOrColumnWhenAllZero);
            Assert.True(viewModel.AllowRowColumnSuppression);

            viewModel.HideRowOrColumnWhenAllZero = false;
            // Setting the checked choice to false is ignored; only setting another choice true
            // changes the choice.
            Assert.True(viewModel.HideRowOrColumnWhenAllZero);
            viewModel.ShowRowOrColumnWhenAllBlank = true;
            // Choosing to show a blank row or column turns SuppressNull off.
            Assert.False(viewModel.SuppressNull);
            Assert.True(viewModel.HasChanges);
            viewModel.UseDocumentPropertiesWhenAllBlank = true;
            // This is the blank-data choice the view model started with, so nothing counts as
            // changed any more.
            Assert.False(viewModel.HasChanges);

            Assert.False(new SelectionPropertiesViewModel(true, null, null, LocationType.Cell).AllowRowColumnSuppression);
            Assert.Throws<ArgumentException>(() => new SelectionPropertiesViewModel(null, null, null, LocationType.Sheet));
        }

        [Fact]
        public void TheFormatsTabRoundsTheSampleAndSetsOneSuppressionAtATime()
        {
            // The thread culture is fixed to en-US so that the sample's group and decimal
            // separators are "," and "."; it is restored in finally because it affects the whole
            // thread.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                var definition = new ReportDocumentDefinition { Suppressions = ReportSuppressions.ZeroRows | ReportSuppressions.BlankRows };
                var viewModel = new DocumentPropertiesFormatsViewModel(definition);
                Assert.Equal(9, viewModel.RoundToOptions.Count);

                viewModel.SelectedRoundToValue = viewModel.RoundToOptions.Single(o => o.Key == Rounding.Thousands);
                // The selection writes straight through to the definition's options.
                Assert.Equal(Rounding.Thousands, definition.Options.Rounding);
                Assert.Equal("2,228,882", viewModel.SampleRoundedNumberIntegral);
                Assert.Equal(".29", viewModel.SampleRoundedNumberDecimal);

                viewModel.HideRowsWithAllZeros = false;
                viewModel.HideColumnsWithNoData = true;
                // Each setting changes only its own flag: ZeroRows goes, BlankColumns is added,
                // and BlankRows stays.
                Assert.Equal(ReportSuppressions.BlankRows | ReportSuppressions.BlankColumns, definition.Suppressions);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private static T Find<T>(Control parent, string name)
            where T : Control
        {
            return parent.Controls.Find(name, true).OfType<T>().Single();
        }

        /// <summary>
        /// Records the messages shown; OK/Cancel questions get <see cref="OkAnswer"/>.
        /// </summary>
        private sealed class RecordingDialogClient : IDialogClient
        {
            public List<string> Shown { get; } = new List<string>();

            public bool OkAnswer { get; set; }

            public void ShowMessage(string message) => Shown.Add("message: " + message);

            public void ShowError(string message) => Shown.Add("error: " + message);

            public bool GetOkCancelInput(string message)
            {
                Shown.Add("ok/cancel: " + message);
                return OkAnswer;
            }

            /// <summary>
            /// Dialogs these tests never expect throw, so an unexpected one fails the test.
            /// </summary>
            public void ShowAboutForm() => throw new NotSupportedException();

            public void ShowUserSettingsDialog(bool areGroupsSupported) => throw new NotSupportedException();

            public bool GetYesNoInput(string message) => throw new NotSupportedException();

            public bool? GetYesNoCancelInput(string message) => throw new NotSupportedException();
        }
    }
}
