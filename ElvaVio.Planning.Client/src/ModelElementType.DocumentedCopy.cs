using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Specifies the model element types used to select a subset when exporting the model, such as all accounts, dimensions, etc. Model elements are the building blocks of a multidimensional report.
  /// </summary>
  public enum ModelElementType
  {
    /// <summary>
    /// No element type has been specified and the element type is not valid.
    /// </summary>
    None,

    /// <summary>
    /// The premises and events that happen during the period
    /// or other application of time that will be planned.
    /// </summary>
    Account,

    /// <summary>
    /// A property of a leaf for an account in an Account dimension or
    /// a custom dimension, defined in a dependent Account Type or
    /// Dimension Type.
    /// </summary>
    Attribute,

    /// <summary>
    /// A currency.
    /// </summary>
    Currency,

    /// <summary>
    /// A category describing some aspect of business or other
    /// characteristic.
    /// </summary>
    Dimension,

    /// <summary>
    /// A element in a dimension. See Element, ElementId.
    /// </summary>
    Level,

    /// <summary>
    /// Each model contains a time dimension that is common to
    /// all other elements in the model and thus does not have to be
    /// specified.
    /// </summary>
    Time,

    /// <summary>
    /// A user.
    /// </summary>
    User,

    /// <summary>
    /// A planning sheet association.
    /// </summary>
    Version
  }
}
