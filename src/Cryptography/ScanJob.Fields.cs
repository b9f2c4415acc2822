using System.Collections.Generic;
using Support;

namespace Cryptography
{
	partial class ScanJob
	{
		/// <summary>
		/// Books that matched the query.
		/// </summary>
		private List<ColumnCatalog> matches;

		/// <summary>
		/// Every book looked at.
		/// </summary>
		private List<ColumnCatalog> scanned;

		/// <summary>
		/// The columns the query's field conditions use.
		/// </summary>
		private List<ColumnCatalog.ColumnDefinition> steps;
	}
}
