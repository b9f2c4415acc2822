using System.Collections.Generic;
using System.Windows.Forms;
using Support;

namespace AlteNix
{
	public partial class ExtraSearchColumnsDialog
	{
		/// <summary>
		/// Starts with the saved choice; rebuilt from the check boxes when the dialog closes.
		/// </summary>
		private List<ColumnCatalog.ColumnDefinition> selectedColumns = ColumnCatalog.GetColumns(FieldNameRegistry.ExtraColumns);

		/// <summary>
		/// The chosen extra columns (after the dialog has closed: the new choice).
		/// </summary>
		internal List<ColumnCatalog.ColumnDefinition> GetSelectedColumns()
		{
			return this.selectedColumns;
		}

		/// <summary>
		/// FormClosed (raised by the base) rebuilds the choice; it is then kept in the registry.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			FieldNameRegistry.ExtraColumns = this.selectedColumns.ConvertAll(column => column.Name);
		}
	}
}
