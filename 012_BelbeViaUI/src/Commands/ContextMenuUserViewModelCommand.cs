using System.Reflection;
using System.Collections.Generic;

using log4net;

namespace BelbeVia.UI.Commands
{
	/// <summary>
	/// Base user view model command.
	/// </summary>
	public abstract class ContextMenuUserViewModelCommand : BelbeVia.UI.ViewModel.UserViewModelCommand
	{
		/// <summary>
		/// Each command class keeps its own logger named after its declaring type.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Creates am instance.
		/// </summary>
		/// <param name="model"></param>
		public ContextMenuUserViewModelCommand(BelbeVia.UI.ViewModel.UserViewModel model) : base(model) { }

		#region Properties. Title

		/// <summary>
		/// Used for context menu.
		/// </summary>
		public string Title
		{
			get { return title; }
			set
			{
				// Title and SubMenus only raise change events when the reference or value actually
				// differs.
				if (value != title)
				{
					OnPropertyChanging("Title");
					title = value;
					OnPropertyChanged("Title");
				}
			}
		}

		private string title;

		#endregion

		#region Properties. SubMenus

		/// <summary>
		/// Used for context menu.
		/// </summary>
		public List<ContextMenuUserViewModelCommand> SubMenus
		{
			get { return subMenus; }
			set
			{
				if (value != subMenus)
				{
					OnPropertyChanging("SubMenus");
					subMenus = value;
					OnPropertyChanged("SubMenus");
				}
			}
		}
		
		/// <summary>
		/// SubMenus starts as an empty list rather than null, so menu building can enumerate it
		/// without a null check unless a caller sets it to null.
		/// </summary>
		private List<ContextMenuUserViewModelCommand> subMenus = new List<ContextMenuUserViewModelCommand>();

		#endregion
	}
}
