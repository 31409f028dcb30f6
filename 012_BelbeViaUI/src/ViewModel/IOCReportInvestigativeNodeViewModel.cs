/*
 * An investigative node that turns on load-configuration requests when constructed. It lazily
 * creates one RunIOCReportViewModelCommand bound to itself and exposes it as SelectNodeCommand, a
 * name that hides the inherited select command when reached through this type.
 */
using System.Windows;
using log4net;
using Microsoft.Win32;
using BelbeVia.UI.ViewModel.Commands;

namespace BelbeVia.UI.ViewModel {
	public class IOCReportInvestigativeNodeViewModel : InvestigativeNodeViewModel {
		private RunIOCReportViewModelCommand selectNodeCommand;

		public IOCReportInvestigativeNodeViewModel() {
			this.SupportsLoadConfigurationRequesting = true;
		}

		public RunIOCReportViewModelCommand SelectNodeCommand {
			get {
				if (this.selectNodeCommand == null) {
					this.selectNodeCommand = new RunIOCReportViewModelCommand(this);
				}
				return this.selectNodeCommand;
			}
		}
	}
}
