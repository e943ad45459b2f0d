using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace Reporting.Tests
{
    /// <summary>
    /// The controller's data service over a Mock adapter (loaded by MEF from DataAdapters/), with a
    /// log-on prompt that gives the queued answers (null: the user cancels) and records each prompt.
    /// The shared session lives in memory maps of this test alone.
    /// </summary>
    internal sealed class MockLogOn
    {
        public const int MockAdapterId = 1;
        public const int GeneratedDataAdapterId = 0;

        public static UserCredential ValidUser => new UserCredential("MockUser", "TopSecret");

        private readonly Queue<ICredential> answers;

        public MockLogOn(int adapterId, params ICredential[] answers)
        {
            this.answers = new Queue<ICredential>(answers);
            var uri = new Uri(adapterId == MockAdapterId ? "http://localhost/mock" : "http://localhost/generated");
            Client = new DataAdapterClient(adapterId, () => new ConnectionInfo(uri, adapterId), Prompt, Messages.Add);
            LastActiveStore = new MemoryMappedDataStore("Reporting.Tests.LastActive." + Guid.NewGuid().ToString("N"), 64);
            var credentialStore = new MemoryMappedDataStore("Reporting.Tests.Credential." + Guid.NewGuid().ToString("N"), 4096);
            Service = new InstanceDataService(new DataAdapterManager(Client, credentialStore, LastActiveStore));
        }

        public DataAdapterClient Client { get; }

        public InstanceDataService Service { get; }

        public IDataStore LastActiveStore { get; }

        /// <summary>Whether each prompt asked for a new log-on.</summary>
        public List<bool> Prompts { get; } = new List<bool>();

        public List<string> Messages { get; } = new List<string>();

        private ICredential Prompt(IEnumerable<LoginProvider> loginProviders, bool preventLoginChange, bool requireNewLogin)
        {
            Prompts.Add(requireNewLogin);
            return answers.Count > 0 ? answers.Dequeue() : null;
        }
    }
}
