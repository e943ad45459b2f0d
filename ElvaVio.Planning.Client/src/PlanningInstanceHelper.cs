namespace ElvaVio.Planning.Client
{
    using ElvaVio.Common;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods to parse instance properties.
    /// </summary>
    /// <typeparam name="T">An <see cref="Common.Instance{T}"/> derived class.</typeparam>
    public class PlanningInstanceHelper<T> where T : Instance<T>
    {
        /// <summary>   
        /// Provides Options string for the filtering SAML workspaces
        /// </summary>        
        private const string SAMLOption = "SAML";

        /// <summary>
        /// Provides Options string for the filtering Norlelix financial workspaces
        /// </summary>        
        private const string NorlelixOption = "NORLELIX";
        /// <summary>
        /// Gets the function used to create the Planning specific Instance.
        /// </summary>
        /// <value>The create instance function.</value>
        public Func<Instance, T> CreateInstance { get; }

        /// <summary>
        /// Gets the function used to determine the instances validity.
        /// </summary>
        /// <value>The is valid instance function.</value>
        public Func<Instance, bool> IsValid { get; }

        /// <summary>
        /// Gets the session timeout.
        /// </summary>
        /// <value>The session timeout.</value>
        public int SessionTimeout { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningInstanceHelper{T}" /> class.
        /// </summary>
        /// <param name="createInstance">The planning create instance function.</param>
        /// <param name="isValid">The is valid instance function.</param>
        /// <exception cref="System.ArgumentNullException">
        /// createInstance is null. or
        /// isValid is null.
        /// </exception>
        public PlanningInstanceHelper(Func<Instance, T> createInstance, Func<Instance, bool> isValid)
        {
            this.CreateInstance = createInstance ?? throw new ArgumentNullException(nameof(createInstance));
            this.IsValid = isValid ?? throw new ArgumentNullException(nameof(isValid));
        }

        /// <summary>
        /// Gets the available instances.
        /// </summary>
        /// <param name="instances">The instances.</param>
        /// <returns>IEnumerable&lt;T&gt;.</returns>
        public IEnumerable<T> GetAvailableInstances(IEnumerable<Instance> instances)
        {
            // Top-level call with no parent, so the valid instances found at the root are yielded.
            return GetAvailableInstances(instances, null);
        }

        /// <summary>
        /// Gets the available instances.
        /// </summary>
        /// <param name="instances">The instances.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>IEnumerable&lt;T&gt;.</returns>
        /// <exception cref="System.ArgumentNullException">instances</exception>
        private IEnumerable<T> GetAvailableInstances(IEnumerable<Instance> instances, T parent = default(T))
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            foreach (var instance in instances)
            {
                T planningInstance = default(T);
                if (instance.IsDefault)
                {
                    // The session timeout comes from the default instance. If several are marked
                    // default, including nested ones, the last one visited wins. This method is an
                    // iterator, so the value is only set once the results are enumerated.
                    this.SessionTimeout = instance.SessionTimeout;
                }

                if (this.IsValidInstance(instance))
                {
                    planningInstance = this.CreateInstance(instance);
                }

                // Children of an invalid instance attach to the nearest valid ancestor. If no
                // ancestor is valid, they are yielded at the top level instead of being lost.
                var parentInstance = planningInstance ?? parent;

                // Descendants are processed before the instance itself, so a parent already has
                // its children when it is yielded or added.
                foreach (var child in this.GetAvailableInstances(instance.Instances, parentInstance))
                {
                    if (parentInstance == null)
                    {
                        yield return child;
                    }
                    else
                    {
                        parentInstance.AddChild(child);
                    }
                }

                if (planningInstance != null)
                {
                    // With no parent, valid instances are yielded. Nested ones are instead
                    // attached to their parent and never yielded on their own.
                    if (parent == null)
                    {
                        yield return planningInstance;
                    }
                    else
                    {
                        parent.AddChild(planningInstance);
                    }

                    planningInstance = null;
                }
            }
        }

        /// <summary>   
        /// Finds SAML workspaces, so we can filter them.
        /// </summary>
        /// <param name="instance">Workspace handled by this module</param>
        /// <returns>TRUE: If workspace identified as SAML</returns>        
        private static bool IsSAML(Instance instance) => StringExtensions.Contains(instance.Options, SAMLOption, StringComparison.Ordinal);

        /// <summary>   
        /// Finds Norlelix financial workspaces, so we can filter them, as then login what we see as FALSE PASSWORD EXPIRED
        /// </summary>
        /// <param name="instance">Workspace handled by this module</param>
        /// <returns>TRUE: If workspace identified as Norlelix workspace</returns>        
        private static bool IsNorlelix(Instance instance) => StringExtensions.Contains(instance.Options, NorlelixOption, StringComparison.Ordinal);


        /// <summary>
        /// Determines whether this instance is valid for client use.
        /// </summary>
        /// <param name="instance">The instance to test.</param>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        private Boolean IsValidInstance(Instance instance) => this.IsValid(instance) && !instance.UserLocked && (!instance.PasswordExpired || IsSAML(instance) || IsNorlelix(instance));
    }
}
