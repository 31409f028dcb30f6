/*
 * Loads the name/value fields of one agent event for the details pane. When RowID changes,
 * OnRowIDChanged runs PopulateEventDetailsRowCommand if it can execute right away. If it can't, it
 * sets eventFieldsRequested, and the command's ExecuteCompleted handler runs it again afterwards.
 * The command runs asynchronously, reads each field row of the event with AgentEventDetailsQuery,
 * and hands the finished EventDetails list to the dispatcher, which assigns it to EventFields.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Threading;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
	public class AgentEventAuditItemViewModel:AuditItemViewModel
	{
		#region Variables

			private string agentEventDetailsQuery = "SELECT * FROM AgentEvents event LEFT OUTER JOIN AgentEventFields field ON event.ID = field.AgentEventID WHERE event.ID = @RowID";

		#endregion

		#region Overides

			#region Overrides of AuditItemViewModel

			protected override void OnRowIDChanged()
			{
				base.OnRowIDChanged();

				if (PopulateEventDetailsRowCommand.CanExecute(null))
				{
					// The flag is cleared before running so that the completion handler does not
					// start the same load a second time.
					eventFieldsRequested = false;
					PopulateEventDetailsRowCommand.Execute(null);
				}
				else
				{
					// The request is remembered here, and
					// populateEventDetailsRowCommand_ExecuteCompleted replays it once the command
					// can execute again. This way a RowID change that arrives while a load is
					// running is not lost.
					eventFieldsRequested = true;
				}
			}

			private bool eventFieldsRequested;

			void populateEventDetailsRowCommand_ExecuteCompleted(object sender, EventArgs e)
			{
				if (eventFieldsRequested && PopulateEventDetailsRowCommand.CanExecute(null))
				{
					eventFieldsRequested = false;
					PopulateEventDetailsRowCommand.Execute(null);
				}
			}

			#endregion

		#endregion

		#region Properties

			public string AgentEventDetailsQuery
			{
				get { return agentEventDetailsQuery; }
				set
				{
					if( value != agentEventDetailsQuery)
					{
						OnPropertyChanging("AgentEventDetailsQuery");
						agentEventDetailsQuery = value;
						OnPropertyChanged("AgentEventDetailsQuery");
					}
				}
			}

			public class EventDetails : List<EventDetail>
			{
				
			}

			public class EventDetail
			{
				public string Name { get; set; }
				public object Value { get; set; }
			}

			private EventDetails eventfields;
			/// <summary>
			/// Each load replaces the whole list. The setter compares references, so every new list
			/// raises a change even when its contents are the same.
			/// </summary>
			public EventDetails EventFields
			{
				get { return eventfields; }
				set
				{
					if ( value != eventfields)
					{
						OnPropertyChanging("EventFields");
						eventfields = value;
						OnPropertyChanged("EventFields");
					}
				}
			}

		#endregion

		#region Commands

			private PopulateEventDetailsRowViewModelCommand populateEventDetailsRowCommand;
			public PopulateEventDetailsRowViewModelCommand PopulateEventDetailsRowCommand
			{
				get
				{
					// The first access creates the command and subscribes the completion handler,
					// so the first call from OnRowIDChanged also wires up the replay path.
					if(populateEventDetailsRowCommand == null)
					{
						populateEventDetailsRowCommand = new PopulateEventDetailsRowViewModelCommand(this);
						populateEventDetailsRowCommand.ExecuteCompleted += new EventHandler(populateEventDetailsRowCommand_ExecuteCompleted);
					}
					return populateEventDetailsRowCommand;
				}
			}

			public class PopulateEventDetailsRowViewModelCommand : UserViewModelCommand
			{
				public PopulateEventDetailsRowViewModelCommand(UserViewModel viewModel) :
					base(viewModel)
				{
					IsManaged = false;
					RunAsynchronously = true;
					IsSilent = true;
				}

				#region Overrides of UserViewModelCommand

				public override bool CanExecute(object parameter)
				{
					return base.CanExecute(parameter);	
				}

				protected override void ExecuteCommand(object parameter)
				{
					AgentEventAuditItemViewModel vm = ViewModel as AgentEventAuditItemViewModel;

					if (vm.Manager == null || vm.Manager.CurrentSession == null)
						throw new ApplicationException("Database not available");

					IDatabaseInterface db = vm.Manager.CurrentSession.Database;
					if (db == null || db.IsOpen == false)
						throw new ApplicationException("Can not update, database not yet opened.");

					if (string.IsNullOrEmpty(vm.UpdateQuery)) throw new ApplicationException("Can not update, query is empty.");

					try
					{
						EventDetails fields = new EventDetails();
						// Each result row becomes one EventDetail. EventFieldName is read with as
						// string, so a NULL or non-string name ends up null.
						foreach (var dr in db.ExecuteQueryEnumerable(vm.AgentEventDetailsQuery, new QueryParameter("@RowID", vm.RowID)))
						{
							var fieldName = dr["EventFieldName"] as string;
							var fieldValue = dr["EventFieldValue"];

							fields.Add(new EventDetail() {Name = fieldName, Value = fieldValue});
						}

						// The list is fully built before this point and is then assigned through
						// the dispatcher at Normal priority, so the binding receives one finished
						// list rather than a list that is still being filled.
						Invoke(DispatcherPriority.Normal, new Action(() => vm.EventFields = fields));
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}

				protected override void ExecuteCommandCompleted()
				{

				}

				#endregion

			}

		#endregion
	}
}
