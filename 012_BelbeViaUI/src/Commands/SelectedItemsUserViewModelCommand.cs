using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using Xceed.Wpf.DataGrid;
using log4net;

namespace BelbeVia.UI.Commands
{
	/// <summary>
	/// For each context command ready only selected items.
	/// </summary>
	public abstract class SelectedItemsUserViewModelCommand : ContextMenuUserViewModelCommand
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Creates am instance.
		/// </summary>
		/// <param name="model"></param>
		public SelectedItemsUserViewModelCommand(BelbeVia.UI.ViewModel.UserViewModel model) : base(model) { }

		#region Functions. CanExecute

		/// <summary>
		/// Determines if the command can be executed.
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override bool CanExecute(object parameter)
		{
			// Check the selected items mode and processparameter accordingly.
			IList list = parameter as IList;
			// A null parameter or one that is not an IList counts as an empty selection.
			if (list == null || list.Count <= 0)
			{
				// With nothing selected, only the Zero, ZeroOrMore and ZeroOrOne modes can still
				// run.
				if (SelectedItemsMode != SelectedItemsCommandMode.ZeroOrOne &&
					SelectedItemsMode != SelectedItemsCommandMode.ZeroOrMore &&
					SelectedItemsMode != SelectedItemsCommandMode.Zero)
					return false;
			}
			else if (SelectedItemsMode == SelectedItemsCommandMode.One &&
					 list.Count != 1 ||
					 SelectedItemsMode == SelectedItemsCommandMode.ZeroOrOne &&
					 list.Count != 1 ||
					 SelectedItemsMode == SelectedItemsCommandMode.OneOrMore &&
					 list.Count <= 0 ||
					 SelectedItemsMode == SelectedItemsCommandMode.MoreThanOne &&
					 list.Count <= 1)
			{
				return false;
			}

			// Implement basic checks.
			return base.CanExecute(parameter);
		}

		#endregion

		#region Definitions. SelectedItemModes

		/// <summary>
		/// Selected items enabled modes.
		/// </summary>
		public enum SelectedItemsCommandMode
		{
			/// <summary>
			/// The mode names give the selection counts a command accepts; CanExecute applies them.
			/// </summary>
			Zero,	
			ZeroOrMore,
			ZeroOrOne,			
			One,			
			OneOrMore,			
			MoreThanOne,
		}

		#endregion

		#region Properties. SelectedItemsMode

		/// <summary>
		/// The mode of possible selected items allowed to this command.
		/// </summary>
		public SelectedItemsCommandMode SelectedItemsMode
		{
			get { return selectedItemsMode; }
			set
			{
				if (value != selectedItemsMode)
				{
					OnPropertyChanging("SelectedItemsMode");
					selectedItemsMode = value;
					OnPropertyChanged("SelectedItemsMode");
				}
			}
		}

		/// <summary>
		/// ZeroOrMore is the default, so a command with no mode set runs with any selection.
		/// </summary>
		private SelectedItemsCommandMode selectedItemsMode = SelectedItemsCommandMode.ZeroOrMore;

		#endregion
	}
}
