using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using Xunit;

namespace Windows.Tests
{
    /// <summary>
    /// The update check as the add-ins run it: ProductUpdater reads updateInfo.xml from the folder
    /// that the update location setting names and keeps its check data through the client.
    /// </summary>
    public sealed class ProductUpdaterTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so the runs never share updateInfo.xml or check data;
        /// Dispose deletes it.
        /// </summary>
        private readonly string updateFolder = Path.Combine(Path.GetTempPath(), "h019-update-" + Guid.NewGuid().ToString("N"));
        private readonly UpdateClient client;

        public ProductUpdaterTests()
        {
            Directory.CreateDirectory(this.updateFolder);
            // The trailing slash makes the Uri name the folder itself; the test without it checks
            // the other form.
            this.client = new UpdateClient(new Uri(this.updateFolder + "/"));
        }

        public void Dispose() => Directory.Delete(this.updateFolder, true);

        /// <summary>
        /// One major version newer is offered. The same version is not. An older one only when
        /// marked as a downgrade.
        /// </summary>
        [Theory]
        [InlineData(1, false, true)]
        [InlineData(0, false, false)]
        [InlineData(-1, false, false)]
        [InlineData(-1, true, true)]
        public void OffersOnlyANewerVersionOrAMarkedDowngrade(int majorOffset, bool isDowngrade, bool expectUpdate)
        {
            var installed = DetailedUpdateInfo.InstalledVersion;
            // Only the major part changes; minor, build and revision stay as installed.
            this.WriteUpdateInfo(new Version(installed.Major + majorOffset, installed.Minor, installed.Build, installed.Revision), isDowngrade: isDowngrade);

            var result = new ProductUpdater(this.client).CheckForDetailedUpdate();

            Assert.Equal(expectUpdate ? ProductUpdateCheckResult.UpdateAvailable : ProductUpdateCheckResult.NoUpdate, result.UpdateCheckResult);
        }

        [Fact]
        public void SkipsACheckThatIsNotDueUnlessForced()
        {
            this.WriteUpdateInfo(NewerVersion);
            Assert.True(new ProductUpdater(this.client).CheckForDetailedUpdate().IsUpdateAvailable);

            // The check date was saved through the client; the next check within the interval is skipped.
            Assert.Equal(ProductUpdateCheckResult.UpdateCheckSkipped, new ProductUpdater(this.client).CheckForDetailedUpdate().UpdateCheckResult);
            Assert.Equal(ProductUpdateCheckResult.UpdateAvailable, new ProductUpdater(this.client).CheckForDetailedUpdate(true).UpdateCheckResult);

            // An interval of 0 makes every check due.
            this.client.Interval = 0;
            Assert.Equal(ProductUpdateCheckResult.UpdateAvailable, new ProductUpdater(this.client).CheckForDetailedUpdate().UpdateCheckResult);
        }

        [Fact]
        public void AFolderLocationWithoutATrailingSlashIsReadInsideTheFolder()
        {
            this.WriteUpdateInfo(NewerVersion);

            var result = new ProductUpdater(new UpdateClient(new Uri(this.updateFolder))).CheckForDetailedUpdate();

            Assert.Equal(ProductUpdateCheckResult.UpdateAvailable, result.UpdateCheckResult);
        }

        [Fact]
        public void InstallingWhileTheCheckIsNotDueOffersNothing()
        {
            this.WriteUpdateInfo(NewerVersion);
            Assert.True(new ProductUpdater(this.client).CheckForDetailedUpdate().IsUpdateAvailable);

            // The check is not due, so nothing is offered and no question is asked.
            Assert.Equal(ProductUpdateResult.None, new ProductUpdater(this.client).TryInstallUpdate());
            Assert.Empty(this.client.Questions);
        }

        [Fact]
        public void APostponedUpdateIsOfferedAgainAsPostponed()
        {
            this.WriteUpdateInfo(NewerVersion);
            var updater = new ProductUpdater(this.client);
            Assert.True(updater.CheckForDetailedUpdate().IsFirstOffer);

            // Answering no postpones. A forced check afterwards reports the offer as postponed and
            // not first.
            this.client.Answer = false;
            Assert.Equal(ProductUpdateResult.Postponed, updater.TryInstallUpdate());
            Assert.Single(this.client.Questions);

            var again = new ProductUpdater(this.client).CheckForDetailedUpdate(true);
            Assert.False(again.IsFirstOffer);
            Assert.True(again.HasBeenPostponed);
        }

        /// <summary>
        /// High is mandatory at once. Normal released 10 days ago is mandatory past a 5-day limit
        /// and soon mandatory under 30. A limit of 0, or Low priority, gives neither.
        /// </summary>
        [Theory]
        [InlineData("High", 0, 30, true, false)]
        [InlineData("Normal", 10, 5, true, false)]
        [InlineData("Normal", 10, 30, false, true)]
        [InlineData("Normal", 10, 0, false, false)]
        [InlineData("Low", 100, 5, false, false)]
        public void AnUpdateBecomesMandatoryByPriorityOrAfterItsPostponementLimit(string priority, int daysSinceRelease, int maxPostponement, bool mandatory, bool mandatorySoon)
        {
            this.WriteUpdateInfo(NewerVersion, priority, DateTime.Today.AddDays(-daysSinceRelease), maxPostponement);

            var result = new ProductUpdater(this.client).CheckForDetailedUpdate();

            Assert.Equal(mandatory, result.IsMandatory);
            Assert.Equal(mandatorySoon, result.WillBeMandatorySoon);
        }

        [Fact]
        public void AMissingUpdateInfoFileIsAnErrorThatIsRemembered()
        {
            // No updateInfo.xml was written, so the check fails. The message names the
            // application, and the failed check date is saved.
            var result = new ProductUpdater(this.client).CheckForDetailedUpdate();

            Assert.True(result.IsErrorResult);
            Assert.Contains(this.client.ApplicationName, result.ErrorMessage);
            Assert.NotEqual(DateTime.MinValue, UpdateCheckInfo.FromByteArray(this.client.GetUpdateData()).FailedCheckDate);
        }

        /// <summary>
        /// One major version above the installed one, minor 0: 4.2 installed gives 5.0.
        /// </summary>
        private static Version NewerVersion => new Version(DetailedUpdateInfo.InstalledVersion.Major + 1, 0);

        private void WriteUpdateInfo(Version version, string priority = "Normal", DateTime? releaseDate = null, int maxPostponement = 30, bool isDowngrade = false)
        {
            // The release date is written as UTC in XML date form.
            var release = XmlConvert.ToString((releaseDate ?? DateTime.Today).ToUniversalTime(), XmlDateTimeSerializationMode.Utc);
            File.WriteAllText(Path.Combine(this.updateFolder, "updateInfo.xml"),
                $@"<updateInfo>
  <version>{version}</version>
  <userPackageRelativeLocation>user/Setup.exe</userPackageRelativeLocation>
  <machinePackageRelativeLocation>machine/Setup.exe</machinePackageRelativeLocation>
  <priority>{priority}</priority>
  <isDowngrade>{(isDowngrade ? "true" : "false")}</isDowngrade>
  <allowedPostponement>7</allowedPostponement>
  <maxPostponement>{maxPostponement}</maxPostponement>
  <releaseDate>{release}</releaseDate>
</updateInfo>");
        }

        /// <summary>
        /// The add-in's side of the update check: where the update location points, where the
        /// check data is kept and how the user answers.
        /// </summary>
        private sealed class UpdateClient : IUpdateClient
        {
            private byte[] updateData;

            public UpdateClient(Uri updateLocation)
            {
                this.UpdateLocation = updateLocation;
            }

            public int? Interval { get; set; }

            public bool Answer { get; set; }

            public List<string> Questions { get; } = new List<string>();

            public string ApplicationName => "Test Add-in";

            public Uri UpdateLocation { get; }

            public string CustomUpdateMessageSegment => null;

            public bool IsMachineInstallation => false;

            public int? UpdateCheckInterval => this.Interval;

            public void SaveUpdateData(byte[] data) => this.updateData = data;

            public byte[] GetUpdateData() => this.updateData;

            public void ClearUpdateData() => this.updateData = null;

            /// <summary>
            /// Any message or close fails the test, since neither is expected in these checks.
            /// </summary>
            public void DisplayMessage(string message) => throw new InvalidOperationException(message);

            /// <summary>
            /// Records each question and answers with Answer, false unless a test sets it.
            /// </summary>
            public bool DisplayYesNoMessage(string message)
            {
                this.Questions.Add(message);
                return this.Answer;
            }

            public void CloseApplication() => throw new InvalidOperationException("The application must not close.");

            public void BeforeClose(SimpleCancellationToken cancellationToken)
            {
            }
        }
    }
}
