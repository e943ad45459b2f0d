/*
 * Declares a store of element results keyed by DataInstance: a synchronous lookup, an asynchronous
 * fetch whose retrieval mode is chosen by GetElementsOption, and pruning down to a given set of
 * instances.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
	/// <summary>
	/// Provides access to cached instance data.
	/// </summary>
	public interface IInstanceDataCache
	{
		ReportElementResult GetReportElementResult(DataInstance dataInstance);
		Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken);

		void RetainValidInstanceData(IEnumerable<DataInstance> validInstances);
	}
}
