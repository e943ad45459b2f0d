/*
 * Holds the outcome of an action as an end state and an optional message, with equality based on
 * the end state alone. Three shared instances cover the plain outcomes. Every constructor chains
 * to the two-argument one, so a result built from a message alone is a failure. The == operator,
 * Equals and GetHashCode all follow the same rule, so results can be compared with == or used as
 * hash keys.
 */
using System;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// The outcome of an <see cref="IAction"/>. Results compare by their end state, so
    /// <c>result == ActionResult.Success</c> tells whether an action succeeded.
    /// </summary>
    public sealed class ActionResult : IEquatable<ActionResult>
    {
        public static readonly ActionResult Success = new ActionResult(ActionEndState.Success);

        public static readonly ActionResult Failed = new ActionResult(ActionEndState.Failed);

        public static readonly ActionResult Canceled = new ActionResult(ActionEndState.Canceled);

        /// <summary>
        /// A result whose action has not ended yet.
        /// </summary>
        public ActionResult()
            : this(ActionEndState.None)
        {
        }

        public ActionResult(ActionEndState endState)
            : this(endState, null)
        {
        }

        /// <summary>
        /// A failed result that tells why.
        /// </summary>
        public ActionResult(string message)
            : this(ActionEndState.Failed, message)
        {
        }

        public ActionResult(ActionEndState endState, string message)
        {
            EndState = endState;
            Message = message;
        }

        public ActionEndState EndState { get; }

        public string Message { get; }

        public bool Equals(ActionResult other)
        {
            // A null other is unequal, and Message is ignored, so new ActionResult("disk full")
            // equals ActionResult.Failed.
            return !ReferenceEquals(other, null) && EndState == other.EndState;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ActionResult);
        }

        public override int GetHashCode()
        {
            // Only the end state is hashed, which matches Equals ignoring Message.
            return EndState.GetHashCode();
        }

        public override string ToString()
        {
            // For example, Failed with the message "timeout" prints "Failed: timeout", and a null
            // or empty message prints just "Failed".
            return string.IsNullOrEmpty(Message) ? EndState.ToString() : EndState + ": " + Message;
        }

        public static bool operator ==(ActionResult left, ActionResult right)
        {
            // Two nulls are equal and a null against a non-null is not, so comparing a possibly
            // null result with Success does not throw.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ActionResult left, ActionResult right)
        {
            return !(left == right);
        }
    }
}
