namespace Configuration
{
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Interaction logic for About.xaml: the tool's name and version.
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="About"/> class.
        /// </summary>
        public About()
        {
            this.InitializeComponent();
            this.txtVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Called when OK button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
