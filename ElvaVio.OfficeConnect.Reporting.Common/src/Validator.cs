/*
 * Base for checks over a non-null context of type T: subclasses supply Requirement and Message and
 * may narrow Condition, and Validate passes unless Condition holds while Requirement fails.
 */
using System;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public abstract class Validator<T> : IValidator where T : class
    {
        public abstract bool Requirement { get; }
        public abstract string Message { get; }

        protected T Context { get; }

        protected Validator(T context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            this.Context = context;
        }

        public virtual bool Condition => true;

        public bool Validate() => Implication(this.Condition, this.Requirement);

        /// <summary>
        /// Material implication: with condition false the result is true; with condition true and
        /// requirement false it is false.
        /// </summary>
        private static bool Implication(bool condition, bool requirement) => !condition || requirement;
    }
}
