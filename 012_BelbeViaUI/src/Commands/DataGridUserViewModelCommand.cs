using System.Reflection;

using Xceed.Wpf.DataGrid;
using log4net;

namespace BelbeVia.UI.Commands
{
	/// <summary>
	/// Base user view model command.
	/// </summary>
	public abstract class DataGridUserViewModelCommand : ContextMenuUserViewModelCommand
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Creates am instance.
		/// </summary>
		/// <param name="model"></param>
		public DataGridUserViewModelCommand(BelbeVia.UI.ViewModel.UserViewModel model) : base(model) { }

		/// <summary>
		/// Determines if the command can be executed.
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override bool CanExecute(object parameter)
		{
			// Check if our parameter are supplied.
			DataGridControl grid = parameter as DataGridControl;
			// Anything other than a DataGridControl, including null, disables the command before
			// the base checks run.
			if (grid == null)
				return false;

			// Implement basic checks.
			return base.CanExecute(parameter);
		}
	}
}
