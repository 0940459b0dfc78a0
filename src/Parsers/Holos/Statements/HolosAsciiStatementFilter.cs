namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	using System.Collections.Generic;

	/// <summary>
	/// Filters data statements by measuring point.
	/// </summary>
	public class HolosAsciiStatementFilter : IHolosAsciiStatementVisitor
	{
		#region Fields

		#region Private

		/// <summary>
		/// Output keeps arrival order; a data statement's slot moves to the end when a newer one
		/// for the same point replaces it.
		/// </summary>
		private readonly List<IHolosAsciiStatement> _FilteredHolosAsciiStatements;
		/// <summary>
		/// Maps measurement point text to the data statement now in the output list, so a
		/// replacement can find and remove the old one.
		/// </summary>
		private readonly Dictionary<string, HolosAsciiDataStatement> _CurrentDataStatements;

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="HolosAsciiStatementFilter" /> class.
		/// </summary>
		public HolosAsciiStatementFilter()
		{
			this._FilteredHolosAsciiStatements = new List<IHolosAsciiStatement>();
			this._CurrentDataStatements = new Dictionary<string, HolosAsciiDataStatement>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the list of filtered holos ascii statements.
		/// </summary>
		public List<IHolosAsciiStatement> FilteredHolosAsciiStatements
		{
			get { return this._FilteredHolosAsciiStatements; }
		}

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// This method checks if the given instance is a data, header or other statement and adds it to the list by calling the correct <see cref="IHolosAsciiStatementVisitor"/> method.
		/// If another data statement with the same measurementpoint was filtered before, this one will be replaced by the new one.
		/// </summary>
		/// <param name="statement"> The statement. </param>
		public void AddStatement(IHolosAsciiStatement statement)
		{
			// Dispatches to the Visit overload for the statement's concrete type; a null statement
			// throws here.
			statement.Accept(this);
		}

		#endregion

		#endregion

		#region IHolosAsciiStatementVisitor implementation

		/// <summary>
		/// This method adds a new DataStatement to the list. If another data statement with the same measurementpoint was filtered before, this one will be replaced by the new one.
		/// </summary>
		/// <param name="holosAsciiStatement">The <see cref="HolosAsciiDataStatement"/>.</param>
		public void Visit(HolosAsciiDataStatement holosAsciiStatement)
		{
			HolosAsciiDataStatement measurementPointDataStatement;
			// The key is the point's text, so points differing only in case or spacing count as
			// distinct.
			if (this._CurrentDataStatements.TryGetValue(holosAsciiStatement.MeasurementPoint.Value, out measurementPointDataStatement))
			{
				// List.Remove compares references, so only the exact earlier instance is dropped,
				// in linear time over the list. Example: data for point A, a header, then data for
				// A again leaves the header followed by the second A.
				this._FilteredHolosAsciiStatements.Remove(measurementPointDataStatement);
			}

			this._FilteredHolosAsciiStatements.Add(holosAsciiStatement);
			// Overwrites the earlier entry so the dictionary always points at the instance now in
			// the list.
			this._CurrentDataStatements[holosAsciiStatement.MeasurementPoint.Value] = holosAsciiStatement;
		}

		/// <summary>
		/// This method adds a new HeaderStatement to the list.
		/// </summary>
		/// <param name="holosAsciiStatement">The <see cref="HolosAsciiHeaderStatement"/>.</param>
		public void Visit(HolosAsciiHeaderStatement holosAsciiStatement)
		{
			// Header, measuring-process and comment statements are never deduplicated; repeats all
			// stay in the output.
			this._FilteredHolosAsciiStatements.Add(holosAsciiStatement);
		}

		/// <summary>
		/// This method adds a new MeasuringProcessStatement to the list.
		/// </summary>
		/// <param name="holosAsciiStatement">The <see cref="HolosAsciiMeasuringProcessStatement"/>.</param>
		public void Visit(HolosAsciiMeasuringProcessStatement holosAsciiStatement)
		{
			this._FilteredHolosAsciiStatements.Add(holosAsciiStatement);
		}

		/// <summary>
		/// This method adds a new HolosAsciiCommentStatement to the list.
		/// </summary>
		/// <param name="holosAsciiStatement">The <see cref="HolosAsciiCommentStatement"/>.</param>
		public void Visit(HolosAsciiCommentStatement holosAsciiStatement)
		{
			this._FilteredHolosAsciiStatements.Add(holosAsciiStatement);
		}

		#endregion
	}
}
