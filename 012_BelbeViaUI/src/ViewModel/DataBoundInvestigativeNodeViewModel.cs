/*
 * Adds a DataPoints value to an investigative node and recomputes it as the last step of content
 * setup. The base content is set up first. CalculateDataPoints does nothing here, so subclasses
 * override it to fill DataPoints.
 */
using log4net;
using System.Reflection;

namespace BelbeVia.UI.ViewModel {
	public class DataBoundInvestigativeNodeViewModel : InvestigativeNodeViewModel {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private DataPoints dataPoints;

		public DataPoints DataPoints {
			get { return this.dataPoints; }
			set {
				if (value != this.dataPoints) {
					OnPropertyChanging("DataPoints");
					this.dataPoints = value;
					OnPropertyChanged("DataPoints");
				}
			}
		}

		public virtual void CalculateDataPoints() {
		}

		protected override void InitializeContent() {
			base.InitializeContent();
			this.CalculateDataPoints();
		}
	}
}
