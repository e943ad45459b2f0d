using System;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace Shared.Tests
{
    public class ReversibleActionTests
    {
        /// <summary>
        /// Ends its Execute as the test says.
        /// </summary>
        private sealed class EndingAction : ReversibleAction
        {
            private readonly ActionResult executeResult;

            public EndingAction(ActionResult executeResult)
            {
                this.executeResult = executeResult;
            }

            protected override ActionResult ExecuteInternal() => executeResult;
        }

        private sealed class OneWayAction : ReversibleAction
        {
            protected override ActionResult ExecuteInternal() => new ActionResult(ActionEndState.Success);
        }

        [Fact]
        public void AnUnsuccessfulExecute_LeavesTheActionUnexecuted()
        {
            // An ActionResult built from a message ends in Failed.
            var failed = new EndingAction(new ActionResult("The sheet is protected."));
            Assert.Equal(ActionEndState.Failed, failed.Execute().EndState);
            // The status stays Unexecuted, so a failed action is never offered for revert.
            Assert.Equal(ReversibleActionStatus.Unexecuted, failed.Status);
        }

        [Fact]
        public void AnActionWithoutRevert_RefusesToRevert()
        {
            var action = new OneWayAction();
            action.Execute();
            // An action that has no Revert override throws and stays Executed.
            Assert.Throws<NotSupportedException>(() => action.Revert());
            Assert.Equal(ReversibleActionStatus.Executed, action.Status);
        }
    }
}
