using System;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace Shared.Tests
{
    public class ReversibleActionTests
    {
        /// <summary>
        /// Adds a number to a total and takes it off again, ending as the test says.
        /// </summary>
        private sealed class AddAction : ReversibleAction
        {
            private readonly int[] total;
            private readonly ActionResult executeResult;

            public AddAction(int[] total, ActionResult executeResult)
            {
                this.total = total;
                this.executeResult = executeResult;
            }

            protected override ActionResult ExecuteInternal()
            {
                if (executeResult == ActionResult.Success)
                    total[0] += 5;
                return executeResult;
            }

            protected override ActionResult RevertInternal()
            {
                total[0] -= 5;
                return ActionResult.Success;
            }
        }

        private sealed class OneWayAction : ReversibleAction
        {
            protected override ActionResult ExecuteInternal() => new ActionResult(ActionEndState.Success);
        }

        [Fact]
        public void ExecuteThenRevert_UndoesTheWorkAndTracksTheStatus()
        {
            var total = new int[1];
            var action = new AddAction(total, new ActionResult(ActionEndState.Success));
            Assert.Equal(ReversibleActionStatus.Unexecuted, action.Status);

            Assert.True(action.Execute() == ActionResult.Success);
            Assert.Equal(5, total[0]);
            Assert.Equal(ReversibleActionStatus.Executed, action.Status);

            Assert.True(action.Revert() == ActionResult.Success);
            Assert.Equal(0, total[0]);
            Assert.Equal(ReversibleActionStatus.Reverted, action.Status);
        }

        [Fact]
        public void AnUnsuccessfulExecute_LeavesTheActionUnexecuted()
        {
            var failed = new AddAction(new int[1], new ActionResult("The sheet is protected."));
            ActionResult result = failed.Execute();
            Assert.Equal(ActionEndState.Failed, result.EndState);
            Assert.Equal("The sheet is protected.", result.Message);
            Assert.Equal(ReversibleActionStatus.Unexecuted, failed.Status);

            var canceled = new AddAction(new int[1], ActionResult.Canceled);
            Assert.True(canceled.Execute() != ActionResult.Success);
            Assert.Equal(ReversibleActionStatus.Unexecuted, canceled.Status);
        }

        [Fact]
        public void AnActionWithoutRevert_RefusesToRevert()
        {
            var action = new OneWayAction();
            action.Execute();
            Assert.Throws<NotSupportedException>(() => action.Revert());
            Assert.Equal(ReversibleActionStatus.Executed, action.Status);
        }
    }
}
