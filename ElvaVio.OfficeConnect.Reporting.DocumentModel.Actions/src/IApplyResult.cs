/*
 * Declares a contract that exposes a read-only sequence of ApplyResultInfo items.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public interface IApplyResult
	{
		IEnumerable<ApplyResultInfo> Result { get; }
	}
}
