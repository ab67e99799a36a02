namespace Configuration
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using EvlaBex;

    /// <summary>
    /// Interaction logic for TrustedUsersEditor.xaml.
    /// </summary>
    public partial class TrustedUsersEditor : Window
    {
        /// <summary>
        /// The login settings.
        /// </summary>
        protected readonly LoginSettings settings; 

        /// <summary>
        /// The users.
        /// </summary>
        protected List<string> users = new List<string>();

        /// <summary>
        /// A value indicating whether to check for settings changed.
        /// </summary>
        private bool checkSettingsChanged;

        /// <summary>
        /// A value indicating whether the settings changed.
        /// </summary>
        private bool settingsChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrustedUsersEditor"/> class.
        /// </summary>
        /// <param name="settingsIn">The settings.</param>
        public TrustedUsersEditor(LoginSettings settingsIn)
        {
            this.InitializeComponent();
            this.settings = settingsIn;
            this.Load();
            this.EnableOrDisableButtons();
        }

        /// <summary>
        /// Loads the users.
        /// </summary>
        private void Load()
        {
            // Suppresses change tracking while the list and selection are filled, so loading alone
            // never marks the settings as changed or enables Apply.
            this.checkSettingsChanged = false;
            // The list box is bound to this same list, so later edits change it in place and need
            // Items.Refresh to show.
            this.users = this.settings.TrustedUsers;
            this.lbUsers.ItemsSource = this.users;

            if (this.users.Count == 0)
            {
                this.checkSettingsChanged = true;
                return;
            }

            this.txtUserName.Text = this.users[0];
            // Selecting the first user raises SelectionChanged, which copies that name into the
            // text box again.
            this.lbUsers.SelectedItem = this.lbUsers.Items[0];
            this.checkSettingsChanged = true;
        }

        /// <summary>
        /// Updates the registry settings.
        /// </summary>
        protected virtual void UpdateSettings()
        {
            if (this.users != null)
            {
                // Only hands the list back to the settings object; nothing is written until
                // settings.Save is called.
                this.settings.TrustedUsers = this.users;
            }
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        private void Save()
        {
            this.UpdateSettings();
            this.settings.Save();
            this.settingsChanged = false;
        }

        /// <summary>
        /// Called when OK button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Save();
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

        /// <summary>
        /// Called when apply button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply turns itself off around the save; any later edit turns it back on through
            // SettingsChanged.
            this.btnApply.IsEnabled = false;
            this.Save();
            this.btnApply.IsEnabled = false;
        }

        /// <summary>
        /// Handles the Click event of the btnAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // At most one blank entry is allowed; a second Add just selects the existing blank one
            // so it can be typed over.
            if (this.users.Contains(String.Empty))
            {
                this.lbUsers.SelectedItem = this.lbUsers.Items[this.users.IndexOf(String.Empty)];
                return;
            }

            this.txtUserName.Text = String.Empty;
            // Adds an empty name as a placeholder; it stays blank until Save replaces it with the
            // text box contents.
            this.users.Add(this.txtUserName.Text);
            this.lbUsers.Items.Refresh();
            this.lbUsers.SelectedItem = this.lbUsers.Items[this.lbUsers.Items.Count - 1];

            this.txtUserName.Focus();
            this.SettingsChanged(sender, e);
            this.txtUserName.Focus();
        }

        /// <summary>
        /// Called when save button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saving replaces the selected entry with the lower-cased text box contents, so names
            // are stored in lower case.
            if (this.lbUsers.SelectedItem == null || !this.users.Contains(this.lbUsers.SelectedItem.ToString()))
            {
                return;
            }

            // Rejects a name already in the list, including the unchanged name of the selected
            // entry.
            if (!this.CheckIfUserIsValid(this.txtUserName.Text.ToLower()))
            {
                return;
            }

            this.users[this.users.IndexOf(this.lbUsers.SelectedItem.ToString())] = this.txtUserName.Text.ToLower();
            // Selects by the new name, whose index is the old entry's slot, so the renamed user
            // stays selected.
            this.lbUsers.SelectedItem = this.lbUsers.Items[this.users.IndexOf(this.txtUserName.Text.ToLower())];
            this.lbUsers.Items.Refresh();
            this.SettingsChanged(sender, e);
        }

        /// <summary>
        /// Called when delete button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbUsers.SelectedItem == null)
            {
                return;
            }

            // Remembers the entry just above the one removed so the selection moves up one;
            // removing the first entry falls back to index 0.
            int listIndex = this.users.IndexOf(this.lbUsers.SelectedItem.ToString()) - 1;
            // Remove deletes only the first matching string, which is the selected one since names
            // are unique.
            this.users.Remove(this.lbUsers.SelectedItem.ToString());

            if (this.lbUsers.Items.Count != 0)
            {
                if (listIndex < 0)
                {
                    listIndex = 0;
                }

                this.lbUsers.SelectedItem = this.lbUsers.Items[listIndex];
            }

            this.lbUsers.Items.Refresh();
            this.SettingsChanged(sender, e);
        }

        /// <summary>
        /// Called when selected list box item selection changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void lbUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected, as with an empty list, the text box is cleared.
            if (this.lbUsers.SelectedItem == null)
            {
                this.txtUserName.Text = String.Empty;
                return;
            }
            
            this.txtUserName.Text = this.lbUsers.SelectedItem.ToString();
        }

        /// <summary>
        /// Called when settings changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void SettingsChanged(object sender, EventArgs e)
        {
            // Ignores changes made by Load, so only user edits count as unsaved changes.
            if (!this.checkSettingsChanged)
            {
                return;
            }

            this.settingsChanged = true;
            this.btnApply.IsEnabled = true;
            // Adding to an empty list or deleting the last user switches the edit controls on or
            // off.
            this.EnableOrDisableButtons();
        }

        /// <summary>
        /// Called before the window closes and checks if settings have changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param> 
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!this.settingsChanged)
            {
                return;
            }

            // Yes saves and closes, No closes and drops the changes, Cancel keeps the window open.
            var shouldSave = MessageBox.Show(
                    "There are unsaved changes, would you like to Save them?",
                    "Warning unsaved settings",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Exclamation);
            
            if (shouldSave == MessageBoxResult.Cancel)
            {
                // Setting Cancel stops the close, whether it came from OK, Cancel or the title
                // bar.
                e.Cancel = true;
                return;
            }

            if (shouldSave == MessageBoxResult.Yes)
            {
                // OK has already saved and cleared settingsChanged, so the prompt only shows for
                // Cancel or the title bar.
                this.Save();
                return;
            }   
        }

        /// <summary>
        /// Check if user already exists.
        /// </summary>
        /// <param name="user">The string user.</param>
        /// <returns>True if the user does not exist.</returns>
        private bool CheckIfUserIsValid(string user)
        {
            if (this.users.Contains(user))
            {
                MessageBox.Show("User already exists");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Enables or disables the editing controls depending on whether there are users.
        /// </summary>
        private void EnableOrDisableButtons()
        {
            // With no users there is nothing to rename or delete, so Save, Delete and the text box
            // are off; only Add stays on.
            if (this.lbUsers.Items.Count > 0)
            {
                this.btnSave.IsEnabled = true;
                this.btnDelete.IsEnabled = true;
                this.txtUserName.IsEnabled = true;
            }
            else
            {
                this.btnSave.IsEnabled = false;
                this.btnDelete.IsEnabled = false;
                this.txtUserName.IsEnabled = false;
            }
        }    
    }
}
