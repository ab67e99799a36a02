namespace Configuration
{
    using System.Windows;
    using EvlaBex;

    /// <summary>
    /// Interaction logic for ScaleTuringImage.xaml: edits the scale of the TURing image.
    /// </summary>
    public partial class ScaleTuringImage : Window
    {
        /// <summary>
        /// The login settings.
        /// </summary>
        private readonly LoginSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleTuringImage"/> class.
        /// </summary>
        /// <param name="settingsIn">The settings.</param>
        public ScaleTuringImage(LoginSettings settingsIn)
        {
            this.InitializeComponent();
            this.settings = settingsIn;
            this.txtWidthScale.Text = this.settings.TURingWidthScalePercent;
            this.txtHeightScale.Text = this.settings.TURingHeightScalePercent;
        }

        /// <summary>
        /// Called when OK button is clicked: writes both percentages and saves them.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.settings.TURingWidthScalePercent = this.txtWidthScale.Text;
            this.settings.TURingHeightScalePercent = this.txtHeightScale.Text;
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
