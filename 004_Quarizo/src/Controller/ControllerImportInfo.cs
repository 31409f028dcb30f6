using System;
using System.Globalization;

namespace Quarizo.Commands
{
    /// <summary>
    /// The labels an import gives indicators on a controller.
    /// </summary>
    public class ControllerImportInfo
    {
        /// <summary>
        /// Gets or sets the label for imported indicators.
        /// </summary>
        public string ImportedLabelText { get; set; }

        /// <summary>
        /// Gets or sets the label for indicators that collide with ones on the controller.
        /// </summary>
        public string CollisionLabelText { get; set; }

        /// <summary>
        /// The labels of an import started now: "Imported" and "Collision" with the date and time.
        /// </summary>
        public static ControllerImportInfo GetDefault()
        {
            string stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            return new ControllerImportInfo
            {
                ImportedLabelText = "Imported " + stamp,
                CollisionLabelText = "Collision " + stamp
            };
        }
    }
}
