using System;
using System.Threading;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.ViewModels;
using Xunit;

namespace Windows.Tests
{
    public class InstanceTreeViewModelTests
    {
        private readonly Instance parent = new Instance(new NameIdentity("parent"), "Parent");
        private readonly Instance child = new Instance(new NameIdentity("child"), "Child");
        private readonly Instance other = new Instance(new NameIdentity("other"), "Other");

        public InstanceTreeViewModelTests()
        {
            // The child is nested, so the first test's initial selection is not a root.
            this.parent.AddChild(this.child);
        }

        [Fact]
        public void SelectingAnInstanceTellsTheOldAndNewInstance()
        {
            var viewModel = new InstanceTreeViewModel<Instance>(new[] { this.parent, this.other }, this.child);
            Assert.Same(this.child, viewModel.SelectedInstance);

            InstanceChangedEventArgs<Instance> change = null;
            // The test waits on the event instead of assuming it is raised before SetSelectedItem
            // returns.
            using (var changed = new ManualResetEventSlim())
            {
                viewModel.SelectedInstanceChanged += (sender, e) => { change = e; changed.Set(); };
                viewModel.SetSelectedItem(this.other.Id);
                Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.Same(this.other, viewModel.SelectedInstance);
            Assert.Same(this.child, change.OldInstance);
            Assert.Same(this.other, change.NewInstance);
        }

        [Fact]
        public void ACanceledChangeRestoresTheOldSelection()
        {
            var viewModel = new InstanceTreeViewModel<Instance>(new[] { this.parent, this.other }, this.parent);
            using (var restored = new ManualResetEventSlim())
            {
                // Cancelling the move to other must raise the event again with parent as the new
                // instance. Only that sets the handle.
                viewModel.SelectedInstanceChanged += (sender, e) =>
                {
                    if (e.NewInstance == this.parent)
                    {
                        restored.Set();
                    }
                    else
                    {
                        e.IsCanceled = true;
                    }
                };

                viewModel.SetSelectedItem(this.other.Id);
                Assert.True(restored.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.Same(this.parent, viewModel.SelectedInstance);
        }

        private sealed class NameIdentity : Identity
        {
            private readonly string name;

            public NameIdentity(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Equal by name only, so a new identity with the same name finds the same instance.
            /// </summary>
            public override bool Equals(Identity other) => other is NameIdentity identity && identity.name == this.name;

            public override XElement ToXml() => new XElement("identity", this.name);

            protected override int GetHashCodeInternal() => this.name.GetHashCode();
        }
    }
}
