namespace Configuration
{
    using System.Globalization;
    using System.Windows;
    using EvlaBex;

    /// <summary>
    /// Interaction logic for Logging.xaml: edits the logging level and the folder of the log files.
    /// </summary>
    public partial class Logging : Window
    {
        /// <summary>
        /// The login settings.
        /// </summary>
        private readonly LoginSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Logging"/> class.
        /// </summary>
        /// <param name="settingsIn">The settings.</param>
        public Logging(LoginSettings settingsIn)
        {
            this.InitializeComponent();
            this.settings = settingsIn;
            // A stored level that is not a number shows as Off.
            int level;
            int.TryParse(this.settings.LoggingLevel, out level);
            this.cbLoggingLevel.SelectedIndex = level;
            this.txtLoggingLocation.Text = this.settings.LoggingLocation;
        }

        /// <summary>
        /// Called when OK button is clicked: writes the level and the folder and saves them.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.settings.LoggingLevel = this.cbLoggingLevel.SelectedIndex.ToString(CultureInfo.InvariantCulture);
            this.settings.LoggingLocation = this.txtLoggingLocation.Text;
            this.settings.Save();
            this.Close();
        }

        /// <summary>
        /// Called when cancel button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
