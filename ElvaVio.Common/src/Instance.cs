namespace ElvaVio.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Instance with default identity type.
    /// </summary>
    public class Instance : Instance<Instance>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Instance"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        public Instance(Identity id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Instance"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="isDefault">True if the instance is the company default one; false otherwise.</param>
        /// <exception cref="System.ArgumentException">Value can't be null or empty.;name.</exception>
        /// <exception cref="System.ArgumentNullException">id.</exception>
        public Instance(Identity id, string name, bool isDefault)
            : base(id, name, isDefault)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Instance"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="isDefault">True if the instance is the company default one; false otherwise.</param>
        /// <param name="areElementsSecured">True if report elements are marked as secured; false otherwise.</param>
        public Instance(Identity id, string name, bool isDefault, bool areElementsSecured)
            : base(id, name, isDefault, areElementsSecured)
        {
        }
    }

    /// <summary>
    /// Represents an instance with hierarchical tree structure.
    /// </summary>
    public abstract class Instance<T>
        where T : Instance<T>
    {
        /// <summary>
        /// AddChild does not check for duplicates, nulls or cycles, so the same child can be listed
        /// twice.
        /// </summary>
        private readonly ICollection<T> children = new Collection<T>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Instance"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        protected Instance(Identity id, string name)
            : this(id, name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Instance"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="isDefault">True if the instance is the company default one; false otherwise.</param>
        /// <exception cref="System.ArgumentException">Value can't be null or empty.;name.</exception>
        /// <exception cref="System.ArgumentNullException">id.</exception>
        protected Instance(Identity id, string name, bool isDefault)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // Name is checked before id, so when both are invalid the name error is the one
            // thrown.
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
            this.Name = name;
            this.IsDefault = isDefault;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Instance"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="isDefault">True if the instance is the company default one; false otherwise.</param>
        /// <param name="areElementsSecured">True if report elements are marked as secured; false otherwise.</param>
        protected Instance(Identity id, string name, bool isDefault, bool areElementsSecured)
            : this(id, name, isDefault)
        {
            this.AreElementsSecured = areElementsSecured;
        }

        /// <summary>
        /// Gets the instance Id.
        /// </summary>
        /// <value>
        /// The instance Id.
        /// </value>
        public Identity Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the session timeout.
        /// </summary>
        /// <value>
        /// The session timeout.
        /// </value>
        public TimeSpan SessionTimeout { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is the company's default one.
        /// </summary>
        /// <value>
        /// True if this instance is the company's default one; false otherwise.
        /// </value>
        public bool IsDefault { get; }

        /// <summary>
        /// Gets a value indicating whether report elements are marked as secured.
        /// </summary>
        /// <value>
        /// True if report elements are marked as secured; false otherwise.
        /// </value>
        public bool AreElementsSecured { get; }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public IEnumerable<T> Children
        {
            get { return this.children; }
        }

        /// <summary>
        /// Adds the child.
        /// </summary>
        /// <param name="child">The child.</param>
        public void AddChild(T child)
        {
            this.children.Add(child);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
        /// <returns>True if the specified object is equal to this one; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Instance<T> instance = obj as Instance<T>;
            // IsDefault, AreElementsSecured and children take no part in equality, so instances
            // that differ only in these compare equal.
            return instance != null &&
                this.Id.Equals(instance.Id) &&
                this.Name.Equals(instance.Name, StringComparison.Ordinal) &&
                this.SessionTimeout.Equals(instance.SessionTimeout);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal instances give equal hashes;
            // SessionTimeout is settable, so changing it while the instance is a dictionary key
            // puts it in the wrong bucket.
            return GeneralUtility.CombineHashCodes(this.Id, this.Name, this.SessionTimeout);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(Instance<T> left, Instance<T> right)
        {
            if ((object)left == null)
            {
                return (object)right == null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(Instance<T> left, Instance<T> right)
        {
            return !(left == right);
        }
    }
}
