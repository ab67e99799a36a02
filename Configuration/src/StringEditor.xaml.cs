namespace Configuration
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for StringEditor.xaml.
    /// </summary>
    public partial class StringEditor : Window
    {
        /// <summary>
        /// Holds the last saved value; only Save copies the text box into it, so Cancel leaves the
        /// value given by the caller.
        /// </summary>
        private string value;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringEditor"/> class.
        /// </summary>
        public StringEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        /// <value>The string.</value>
        public string Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                // Fills the text box too, so the dialog opens showing the current value; set it
                // before showing the dialog.
                this.txtValue.Text = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="StringEditor"/> was updated.
        /// </summary>
        /// <value>True if updated, otherwise false.</value>
        public bool Updated
        {
            get;
            private set;
        }

        /// <summary>
        /// Called when [cancel button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Callers read Updated after the dialog closes to decide whether to take Value;
            // closing by the title bar also leaves it false.
            this.Updated = false;
            this.Close();
        }

        /// <summary>
        /// Called when [save button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            // Takes the text exactly as typed, with no trimming or lower-casing; an empty text box
            // saves an empty string.
            this.value = this.txtValue.Text;
            this.Updated = true;
            this.Close();
        }
    }
}
