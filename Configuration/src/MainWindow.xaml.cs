/*
 * Runs the settings window. Load copies the stored login settings into the controls, the event
 * handlers keep dependent controls consistent and mark the form as changed, and Save copies the
 * controls back and persists them. One LoginSettings instance, created in the constructor, is
 * handed to the scaling, trusted-user and logging dialogs and is also used for import and export.
 * The checkSettingsChanged flag turns off change tracking and protocol rebuilding while Load fills
 * the controls, and settingsChanged decides whether closing asks to save. TestConnection posts a
 * small XML request built from the on-screen values and shows the outcome in a message box.
 */
using Microsoft.Win32;
using EvlaBex;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Bit flags for the allowed secure protocols. Each member is a distinct bit, so a stored
        /// integer such as 10 decodes to TLS1 | TLS12 (2 + 8).
        /// </summary>
        [Flags]
        public enum SecureProtocol
        {
            None = 0,
            SSL3 = 1,
            TLS1 = 2,
            TLS11 = 4,
            TLS12 = 8,
        }

        /// <summary>
        /// Holds both the loaded and the edited values. Dialogs and import/export work on this same
        /// instance, so their changes reach Save and Load.
        /// </summary>
        private readonly LoginSettings settings;
        /// <summary>
        /// Gate for change tracking. It is false by default and while Load runs, so control updates
        /// made by code neither enable Apply nor rebuild the protocol flags.
        /// </summary>
        private bool checkSettingsChanged;
        /// <summary>
        /// Set by SettingsChanged and cleared by Save and after the first Load. Window_Closing
        /// prompts only while it is true.
        /// </summary>
        private bool settingsChanged;
        /// <summary>
        /// Working copy of the protocol flags. Load sets it from the stored value,
        /// tlsVersionChanged_Checked rebuilds it from the check boxes, TestConnection uses it, and
        /// Save stores it as an int.
        /// </summary>
        private SecureProtocol protocol;

        public MainWindow()
        {
            InitializeComponent();
            settings = new LoginSettings();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached here, before Load, so the combo box changes made by Load
            // already reach AuthenticationMethodChanged.
            cbAuthenticationMethod.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbAuthenticationMethod_SelectionChanged);
            cbAuthenticationMethod.DropDownClosed += new System.EventHandler(cbAuthenticationMethod_DropDownClosed);

            Load();
            // Load may have raised change events, but SettingsChanged ignores them while the gate
            // is off. This line makes sure the form starts out clean.
            settingsChanged = false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "Load")]
        private void Load()
        {
            // Turned off first, so the control updates below don't mark the form changed or
            // overwrite the protocol field.
            checkSettingsChanged = false;

            txtRennenoIP.Text = settings.SwivelIP;
            txtRennenoPort.Text = settings.SwivelPort;
            txtRennenoContext.Text = settings.SwivelContext;
            txtRennenoSecret.Password = settings.SwivelSecret;
            cbRennenoSSL.IsChecked = settings.SwivelSSL;
            cbRennenoAcceptSelfSignedCerts.IsChecked = settings.SwivelAllowSelfCert;

            txtOneTouchTimeout.Text = settings.OneTouchTimeout;

            // Maps the stored credential key to the combo box text. A key not listed here leaves
            // the combo box text as it was.
            switch (settings.SelectedCredential)
            {
                case "pinpad":
                    cbAuthenticationMethod.Text = "PINpad";
                    break;
                case "turing":
                    cbAuthenticationMethod.Text = "TURing";
                    break;
                case "smsondemand":
                    cbAuthenticationMethod.Text = "On Demand";
                    break;
                case "requestless":
                    cbAuthenticationMethod.Text = "Other Two Factor";
                    break;
                case "push":
                    cbAuthenticationMethod.Text = "One Touch";
                    break;
                case "none":
                    cbAuthenticationMethod.Text = "None";
                    break;
            }

            // The protocol field is set straight from the stored value here, because
            // tlsVersionChanged_Checked does nothing while checkSettingsChanged is false. The
            // checkbox updates below therefore never rebuild it during a load.
            protocol = (SecureProtocol)settings.SecurityProtocol;
            // Each box reflects one bit. For example, a stored 10 checks cbTLS10 and cbTLS12 and
            // clears the other two.
            cbSSL3.IsChecked = (protocol & SecureProtocol.SSL3) != 0;
            cbTLS10.IsChecked = (protocol & SecureProtocol.TLS1) != 0;
            cbTLS11.IsChecked = (protocol & SecureProtocol.TLS11) != 0;
            cbTLS12.IsChecked = (protocol & SecureProtocol.TLS12) != 0;

            cbTestMode.IsChecked = settings.TestMode;
            cbIgnoreDomainPrefix.IsChecked = settings.IgnoreDomainPrefix;
            cbIgnoreDomainSuffix.IsChecked = settings.IgnoreDomainSuffix;
            cbAllowUnknownUsersOnline.IsChecked = settings.AllowUnknownUsersOnline;
            cbAllowUnknownUsersOffline.IsChecked = settings.AllowUnknownUsersOffline;
            cbRequireForUnlockScreen.IsChecked = settings.RequireForLockScreen;
            cbRemoteOnly.IsChecked = settings.RemoteOnly;
            cbPasswordCaching.IsChecked = settings.PasswordCaching;

            cbAllowDefaultAuthentication.IsChecked = settings.AllowDefaultAuthentication;
            cbAllowOfflineAuthentication.IsChecked = settings.AllowOfflineAuthentication;
            // Fail is checked only when neither fallback is allowed. For example, default false
            // and offline false gives true, and either one true gives false.
            cbFailAuthentication.IsChecked = !settings.AllowDefaultAuthentication && !settings.AllowOfflineAuthentication;
            // Run again now that the offline options hold their stored values.
            AuthenticationMethodChanged(cbAuthenticationMethod.Text);

            // Only three Direct Access methods are known here. Any other stored value leaves the
            // combo box text unchanged.
            switch (settings.DirectAccessCredential)
            {
                case "requestless":
                    cbDirectAccessAuthenticationMethod.Text = "Other Two Factor";
                    break;
                case "smsondemand":
                    cbDirectAccessAuthenticationMethod.Text = "On Demand";
                    break;
                case "push":
                    cbDirectAccessAuthenticationMethod.Text = "One Touch";
                    break;
            }

            cbDirectAccessEnabled.IsChecked = settings.DirectAccess;

            // Change tracking resumes only after every control holds its stored value.
            checkSettingsChanged = true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Save clears settingsChanged, so the Window_Closing that Close raises does not ask
            // again.
            Save();
            Close();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Close still goes through Window_Closing, so cancelling with unsaved edits shows the
            // save prompt instead of discarding silently.
            Close();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply stays disabled until SettingsChanged sees the next edit.
            btnApply.IsEnabled = false;
            Save();
        }

        private void txtOneTouchTimeout_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled rejects the typed text. For example, "7" passes the
            // digits-only pattern and "a" or "-" does not.
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        private void txtOneTouchTimeout_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasted data must be a string of one or more digits. Non-text data, and text such as
            // "12a" or an empty string, cancels the paste.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch((string)e.DataObject.GetData(typeof(string)), "^[0-9]+$"))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            // Edits count only after Load has finished. During Load this handler does nothing.
            if (checkSettingsChanged)
            {
                settingsChanged = true;
                btnApply.IsEnabled = true;
            }
        }

        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            // TestConnection handles its own request errors. This catch only sees failures outside
            // its inner try, such as reading an unset IsChecked while building the URL. It shows
            // the full exception text first and then a short explanation.
            try
            {
                TestConnection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                MessageBox.Show("There was an error while testing the connection.\n" +
                    "please make sure the settings you have entered are correct and there is nothing blocking the connection to Renneno.\n" + ex.Message,
                    "Renneno connection Test");
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults")]
        private void TestConnection()
        {
            StringBuilder url = new StringBuilder();
            url.Append(cbRennenoSSL.IsChecked.Value ? "https://" : "http://");
            url.Append(txtRennenoIP.Text);
            url.Append(":");
            url.Append(txtRennenoPort.Text);
            url.Append("/");
            url.Append(txtRennenoContext.Text);
            url.Append("/AgentXML");

            string response;
            HttpWebRequest request = null;
            HttpWebResponse httpResponse;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(url.ToString());
                request.Method = "POST";

                if (cbRennenoAcceptSelfSignedCerts.IsChecked.Value)
                {
                    // ServerCertificateValidationCallback is a process-wide setting, so the choice
                    // made here also applies to any later HTTPS request in this process until it
                    // is set again.
                    ServicePointManager.ServerCertificateValidationCallback = SelfSignedCertificateValidator;
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = StrictCertificateValidator;
                }

                // SystemDefault has the value zero, so with no boxes checked the operating
                // system's default protocols are used. Otherwise the flags are ORed in; for
                // example, TLS11 | TLS12 becomes Tls11 | Tls12.
                SecurityProtocolType sptFlags = SecurityProtocolType.SystemDefault;

                if ((protocol & SecureProtocol.SSL3) > 0)
                {
                    sptFlags |= SecurityProtocolType.Ssl3;
                }
                if ((protocol & SecureProtocol.TLS1) > 0)
                {
                    sptFlags |= SecurityProtocolType.Tls;

                }
                if ((protocol & SecureProtocol.TLS11) > 0)
                {
                    sptFlags |= SecurityProtocolType.Tls11;

                }
                if ((protocol & SecureProtocol.TLS12) > 0)
                {
                    sptFlags |= SecurityProtocolType.Tls12;

                }
                // Also process-wide, like the certificate callback.
                ServicePointManager.SecurityProtocol = sptFlags;

                // Opening the request stream connects, handshake included, so it comes after the
                // certificate and protocol settings above.
                using (StreamWriter outStream = new StreamWriter(request.GetRequestStream()))
                {
                    // Asks whether a placeholder user exists. The request is used to check that
                    // the agent secret is accepted, not to look up a real account.
                    outStream.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?><SASRequest><Action>exists</Action><Username>dummy</Username><Secret>");
                    // Escape replaces XML-special characters such as < and & in the secret, so the
                    // request stays well-formed.
                    outStream.Write(System.Security.SecurityElement.Escape(txtRennenoSecret.Password));
                    outStream.Write("</Secret></SASRequest>");
                }

                httpResponse = (HttpWebResponse)request.GetResponse();
                // Only a 200 reply is parsed. Other success statuses are reported with their code
                // and description.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        string output = reader.ReadToEnd();
                        try
                        {
                            XmlDocument xmlResponse = new XmlDocument();
                            xmlResponse.LoadXml(output);
                            XmlElement rootElement = xmlResponse.DocumentElement;
                            if (rootElement == null)
                            {
                                throw new XmlException("Empty document");
                            }

                            // A missing or empty Error element counts as success. The unauthorized
                            // code gets its own message, and any other error text is shown as
                            // received.
                            XmlElement error = rootElement["Error"];
                            if (error != null)
                            {
                                string errorMessage = error.InnerText;
                                if (errorMessage != string.Empty)
                                {
                                    if ("AGENT_ERROR_UNAUTHORIZED".Equals(errorMessage))
                                    {
                                        response = "Either the Renneno agent has not been defined, or the secret is wrong";
                                    }
                                    else
                                    {
                                        response = "The following error was received from Renneno: \"" + errorMessage + "\"";
                                    }
                                }
                                else
                                {
                                    response = "Renneno Connection settings are correct";
                                }
                            }
                            else
                            {
                                response = "Renneno Connection settings are correct";
                            }
                        }
                        catch (XmlException)
                        {
                            // Raised both for text that is not XML and for the empty-root case
                            // thrown above.
                            response = "The Renneno server returned an invalid response";
                        }
                    }
                }
                else if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    response = "The context \"" + txtRennenoContext.Text + "\" cannot be found";
                }
                else
                {
                    response = "The request returned an error status: \"" + httpResponse.StatusCode + ": " + httpResponse.StatusDescription + "\"";
                }
            }
            catch (WebException e)
            {
                // Maps the common failure statuses to user-facing text. Any status not listed
                // falls back to the generic message.
                switch (e.Status)
                {
                    case WebExceptionStatus.Timeout:
                        response = "Unable to contact the Renneno server";
                        break;
                    case WebExceptionStatus.NameResolutionFailure:
                        response = "Unable to identify the server \"" + txtRennenoIP.Text + "\"";
                        break;
                    case WebExceptionStatus.TrustFailure:
                        response = "The server certificate is not valid, and you have not checked the option to accept self-signed certificates";
                        break;
                    // ProtocolError means the server answered with an error status; only Not Found
                    // is reported as an unknown context. The response is closed to free its connection.
                    case WebExceptionStatus.ProtocolError:
                        using (HttpWebResponse errorResponse = (HttpWebResponse)e.Response)
                        {
                            response = errorResponse.StatusCode == HttpStatusCode.NotFound
                                ? "The context \"" + txtRennenoContext.Text + "\" cannot be found"
                                : "The request returned an error status: \"" + errorResponse.StatusCode + ": " + errorResponse.StatusDescription + "\"";
                        }
                        break;
                    default:
                        response = "An error occurred connecting to the Renneno server";
                        break;
                }
            }
            catch (UriFormatException)
            {
                // WebRequest.Create throws this when the assembled text is not a valid URI, for
                // example when the port field holds letters.
                response = "The URL \"" + url + "\" is not valid";
            }
            catch (Exception e)
            {
                // Shows the whole exception, stack trace included, not just its message.
                response = "An unexpected error occurred: " + e;
            }
            MessageBox.Show(response, "Renneno connection Test");
        }

        private bool SelfSignedCertificateValidator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Validator which allows self-signed certificates but rejects any other chain problem
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            // With a policy error present, a missing certificate or chain means there is nothing
            // to inspect, so the connection is rejected.
            if (certificate == null || chain == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                return false;
            }
            // Every chain status must be NoError or UntrustedRoot. For example, a lone
            // UntrustedRoot status passes, while UntrustedRoot plus NotTimeValid fails.
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                if (status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot)
                {
                    return false;
                }
            }
            return true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters")]
        private bool StrictCertificateValidator(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Real validator which doesn't allow self-signed certificates
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void cbAuthenticationMethod_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Both handlers run the same two steps, so the offline options are refreshed whether
            // the choice arrives as a selection change or when the list closes.
            AuthenticationMethodChanged(cbAuthenticationMethod.Text);
            SettingsChanged(sender, e);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void cbAuthenticationMethod_DropDownClosed(object sender, System.EventArgs e)
        {
            AuthenticationMethodChanged(cbAuthenticationMethod.Text);
            SettingsChanged(sender, e);
        }

        /// <summary>
        /// Only PINpad, TURing and Other Two Factor allow offline authentication. Any other text,
        /// including an empty one, disables it.
        /// </summary>
        private void AuthenticationMethodChanged(string method)
        {
            // Reset the options as they shouldn't be visible anyway
            if (method.Equals("PINpad") || method.Equals("TURing") || method.Equals("Other Two Factor"))
            {
                cbAllowOfflineAuthentication.IsEnabled = true;
            }
            else
            {
                // When offline authentication is turned off, Fail is checked in its place, and
                // unknown offline users are cleared too. IsChecked is cast to bool, so these boxes
                // must stay two-state.
                if ((bool)cbAllowOfflineAuthentication.IsChecked)
                {
                    cbAllowOfflineAuthentication.IsChecked = false;
                    cbFailAuthentication.IsChecked = true;
                }
                if ((bool)cbAllowUnknownUsersOffline.IsChecked)
                {
                    cbAllowUnknownUsersOffline.IsChecked = false;
                }
                cbAllowOfflineAuthentication.IsEnabled = false;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void cbAllowOfflineAuthentication_Checked(object sender, RoutedEventArgs e)
        {
            // Unknown offline users are allowed only while offline authentication is on.
            // Unchecking it clears and disables that option.
            if ((bool)cbAllowOfflineAuthentication.IsChecked)
            {
                cbAllowUnknownUsersOffline.IsEnabled = true;
            }
            else
            {
                cbAllowUnknownUsersOffline.IsChecked = false;
                cbAllowUnknownUsersOffline.IsEnabled = false;
            }
            SettingsChanged(sender, e);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void cbRennenoSSL_Checked(object sender, RoutedEventArgs e)
        {
            // The self-signed option and the protocol group apply only to HTTPS. Turning SSL off
            // clears the self-signed option, but the protocol field keeps its flags and Save still
            // stores them.
            if ((bool)cbRennenoSSL.IsChecked)
            {
                cbRennenoAcceptSelfSignedCerts.IsEnabled = true;
                gbSecurityProtocol.IsEnabled = true;
            }
            else
            {
                cbRennenoAcceptSelfSignedCerts.IsChecked = false;
                cbRennenoAcceptSelfSignedCerts.IsEnabled = false;
                gbSecurityProtocol.IsEnabled = false;
            }
            SettingsChanged(sender, e);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void tlsVersionChanged_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped during Load, which sets the protocol field from the stored value itself.
            if (checkSettingsChanged)
            {
                // Rebuilt from all four boxes on every change, not toggled by one bit. For
                // example, TLS 1.0 and 1.2 checked gives 2 | 8 = 10.
                protocol = SecureProtocol.None;
                if ((bool)cbSSL3.IsChecked)
                {
                    protocol = protocol | SecureProtocol.SSL3;
                }
                if ((bool)cbTLS10.IsChecked)
                {
                    protocol = protocol | SecureProtocol.TLS1;
                }
                if ((bool)cbTLS11.IsChecked)
                {
                    protocol = protocol | SecureProtocol.TLS11;

                }
                if ((bool)cbTLS12.IsChecked)
                {
                    protocol = protocol | SecureProtocol.TLS12;

                }
                SettingsChanged(sender, e);
            }
        }

        protected void Save()
        {
            settings.SwivelIP = txtRennenoIP.Text;
            settings.SwivelPort = txtRennenoPort.Text;
            settings.SwivelContext = txtRennenoContext.Text;
            settings.SwivelSecret = txtRennenoSecret.Password;
            settings.SwivelSSL = (bool)cbRennenoSSL.IsChecked;
            // Stored as the plain int of the flags, which Load casts back to SecureProtocol.
            settings.SecurityProtocol = (int)protocol;
            settings.SwivelAllowSelfCert = (bool)cbRennenoAcceptSelfSignedCerts.IsChecked;

            settings.OneTouchTimeout = txtOneTouchTimeout.Text;

            // Reverse of the mapping in Load. Combo box text not listed here leaves the stored
            // credential unchanged.
            switch (cbAuthenticationMethod.Text)
            {
                case "PINpad":
                    settings.SelectedCredential = "pinpad";
                    break;
                case "TURing":
                    settings.SelectedCredential = "turing";
                    break;
                case "On Demand":
                    settings.SelectedCredential = "smsondemand";
                    break;
                case "Other Two Factor":
                    settings.SelectedCredential = "requestless";
                    break;
                case "One Touch":
                    settings.SelectedCredential = "push";
                    break;
                case "None":
                    settings.SelectedCredential = "none";
                    break;
            }

            settings.TestMode = (bool)cbTestMode.IsChecked;
            settings.IgnoreDomainPrefix = (bool)cbIgnoreDomainPrefix.IsChecked;
            settings.IgnoreDomainSuffix = (bool)cbIgnoreDomainSuffix.IsChecked;
            settings.AllowUnknownUsersOnline = (bool)cbAllowUnknownUsersOnline.IsChecked;
            settings.AllowUnknownUsersOffline= (bool)cbAllowUnknownUsersOffline.IsChecked;
            settings.RequireForLockScreen = (bool)cbRequireForUnlockScreen.IsChecked;
            settings.RemoteOnly = (bool)cbRemoteOnly.IsChecked;
            settings.PasswordCaching = (bool)cbPasswordCaching.IsChecked;

            settings.AllowDefaultAuthentication = (bool)cbAllowDefaultAuthentication.IsChecked;
            settings.AllowOfflineAuthentication = (bool)cbAllowOfflineAuthentication.IsChecked;

            // Only these three texts are written. Any other combo box text keeps the previous
            // Direct Access credential.
            switch (cbDirectAccessAuthenticationMethod.Text)
            {
                case "Other Two Factor":
                    settings.DirectAccessCredential = "requestless";
                    break;
                case "On Demand":
                    settings.DirectAccessCredential = "smsondemand";
                    break;
                case "One Touch":
                    settings.DirectAccessCredential = "push";
                    break;
            }

            settings.DirectAccess = (bool)cbDirectAccessEnabled.IsChecked;

            // Called only after every field has been copied, so everything is saved together.
            settings.Save();

            settingsChanged = false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void ScaleTURingImage_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Receives the shared settings instance. Owner keeps the modal dialog tied to this
            // window.
            ScaleTuringImage scaleDialog = new ScaleTuringImage(settings)
            {
                Owner = this
            };
            scaleDialog.ShowDialog();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (settingsChanged)
            {
                // Yes saves and then lets the window close, No closes without saving, and Cancel
                // keeps the window open.
                MessageBoxResult result = MessageBox.Show("There are unsaved changes, would you like to save them?", "Warning unsaved settings", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                    case MessageBoxResult.Yes:
                        Save();
                        break;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void ImportSettings_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "XML files|*.xml|All files|*.*"
            };

            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    // Load also turns off change tracking while it fills the controls, so an
                    // import neither marks the form changed nor enables Apply.
                    settings.LoadFromFile(openFileDialog.FileName);
                    // LoadFromFile has already written the imported settings; Load shows them.
                    Load();

                }
                catch (Exception ex)
                {
                    // Any failure, from reading the file or from refreshing the controls, is
                    // reported only by its message.
                    MessageBox.Show("An error occurred trying to load the settings: " + ex.Message, "Configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void ExportSettings_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts with a suggested file name and an XML filter.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = "scps.xml",
                Filter = "XML files|*.xml|All files|*.*"
            };

            bool? result = saveFileDialog.ShowDialog(this);

            if (result == true)
            {
                try
                {
                    // Save runs first, so the exported file holds the on-screen values, including
                    // edits not yet applied, and they are also persisted.
                    Save();
                    settings.SaveToFile(saveFileDialog.FileName);

                }
                catch (Exception ex)
                {
                    // Errors from either Save or the file write end up here.
                    MessageBox.Show("An error occurred trying to export the settings: " + ex.Message, "Configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void About_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            About aboutDialog = new About
            {
                Owner = this
            };
            aboutDialog.ShowDialog();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void TrustedUsers_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The editor works on the shared settings instance, not a copy made here.
            TrustedUsersEditor trustedUsersDialog = new TrustedUsersEditor(settings)
            {
                Owner = this
            };
            trustedUsersDialog.ShowDialog();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
        private void Logging_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Like the other dialogs, it gets the shared settings and is shown modally over this
            // window.
            Logging logDialog = new Logging(settings)
            {
                Owner = this
            };
            logDialog.ShowDialog();
        }
    }
}
