/*
 * Shows a malware rating index report for the selected row in the details area. A RowID change
 * runs PopulateCommand, which executes only when the current session's database is open and the
 * Manager's MriEngine reports that it is ready. It then sets ReportViewModel to a new report model
 * whose ProcessID is the RowID. A RowID change that arrives while these conditions are not met is
 * not retried.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
	/// <summary>
	/// View Model that shows the malware rating index report for the selected row.
	/// </summary>
	public class MRIReportAuditItemViewModel : AuditItemViewModelBase
	{
		#region ctor

			public MRIReportAuditItemViewModel() : base()
			{
				AlwaysVisible = true;
				HideInDetails = true;
			}

		#endregion

		#region Overrides of AuditItemViewModel

			protected override void OnRowIDChanged()
			{
				UpdateContent();
				base.OnRowIDChanged();
			}

			#endregion

		#region Properties

			private MalwareRatingIndexReportViewModel reportViewModel;
			public MalwareRatingIndexReportViewModel ReportViewModel
			{
				get { return reportViewModel; }
				set
				{
					if(value != reportViewModel)
					{
						OnPropertyChanging("ReportViewModel");
						reportViewModel = value;
						OnPropertyChanged("ReportViewModel");
					}
				}
			}



			#endregion

		#region Methods

			protected virtual void UpdateContent()
			{
				// If CanExecute is false the request is dropped. Unlike
				// AgentEventAuditItemViewModel, this class keeps no flag that replays the request
				// later.
				if (PopulateCommand.CanExecute(null))
				{
					PopulateCommand.Execute(null);
				}
			}

			#endregion

		#region Commands

			private PopulateViewModelCommand populateCommand;

			public PopulateViewModelCommand PopulateCommand
			{
				// The command is created on first use and then reused for the lifetime of this
				// item.
				get { return populateCommand ?? (populateCommand = new PopulateViewModelCommand(this)); }
			}

			#region Commands

				/// <summary>
				/// Creates the report view model for the current RowID once the database is open
				/// and the Manager's MriEngine is ready to calculate.
				/// </summary>
				public class PopulateViewModelCommand : UserViewModelCommand
				{
					#region ctor

					public PopulateViewModelCommand(UserViewModel viewModel) :
						base(viewModel)
					{
						IsManaged = false;
						RunAsynchronously = true;
						IsSilent = true;
					}

					#endregion

					#region Overrides of UserViewModelCommand

					public override bool CanExecute(object parameter)
					{
						MRIReportAuditItemViewModel vm = this.ViewModel as MRIReportAuditItemViewModel;

						if (vm == null || vm.Manager == null || vm.Manager.CurrentSession == null || vm.Manager.CurrentSession.Database == null || vm.Manager.CurrentSession.Database.IsOpen == false )
							return false;

						var me = vm.Manager.MriEngine;
						if (me == null || me.IsMRIReadyToCalculate == false)
							return false;

						return base.CanExecute(parameter);
					}

					protected override void ExecuteCommand(object parameter)
					{
						MRIReportAuditItemViewModel vm = this.ViewModel as MRIReportAuditItemViewModel;

						// Repeats the CanExecute conditions but throws instead of returning false,
						// because the state can differ by the time the asynchronous run starts.
						if (vm == null || vm.Manager == null || vm.Manager.CurrentSession == null || vm.Manager.CurrentSession.Database == null || vm.Manager.CurrentSession.Database.IsOpen == false )
							throw new ApplicationException("MRIEngine not available");

						var me = vm.Manager.MriEngine;
						if (me == null || me.IsMRIReadyToCalculate == false)
							throw new ApplicationException("MRIEngine not available or ready");

						MalwareRatingIndexReportViewModel result = new MalwareRatingIndexReportViewModel();

						// The row ID is used as the report's process ID. Because each run creates
						// a new instance, the ReportViewModel setter always raises a change.
						result.ProcessID = vm.RowID;
						vm.ReportViewModel = result;
					}

					protected override void ExecuteCommandCompleted()
					{

					}

					#endregion
				}

			#endregion

		#endregion
	}
}
