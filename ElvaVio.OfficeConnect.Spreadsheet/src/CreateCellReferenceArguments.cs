namespace ElvaVio.OfficeConnect.Spreadsheet
{
	/// <summary>
	/// Identifies a <see cref="CellReferenceLocation"/> on a spreadsheet by address.
	/// </summary>
	/// <typeparam name="T">This type is returned when the <see cref="CellReferenceLocation"/> is created.</typeparam>
	public class CreateCellReferenceArguments<T>
	{
		/// <summary>
		/// Gets the key passed to the constructor.
		/// </summary>
		public T CorrelationId { get; }

		/// <summary>
		/// The location being referenced by the <see cref="CellReferenceLocation"/> to be created.
		/// </summary>
		public CellReferenceLocationInfo LocationInfo { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateCellReferenceArguments{T}"/> class.
		/// </summary>
		/// <param name="locationInfo">The location being referenced by the <see cref="CellReferenceLocation"/> to be created.</param>
		public CreateCellReferenceArguments(CellReferenceLocationInfo locationInfo)
		{
			// The correlation id keeps its default value of T when this constructor is used alone.
			this.LocationInfo = locationInfo;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateCellReferenceArguments{T}"/> class.
		/// </summary>
		/// <param name="correlationId">The key of the parent location. This will be returned when the asynchronous update completes.</param>
		/// <param name="locationInfo">The location being referenced by the <see cref="CellReferenceLocation"/> to be created.</param>
		public CreateCellReferenceArguments(T correlationId, CellReferenceLocationInfo locationInfo) : this(locationInfo)
		{
			// The chained constructor runs first, so LocationInfo is already set when the
			// correlation id is stored.
			CorrelationId = correlationId;
		}
	}
}
