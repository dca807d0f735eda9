/*
 * Drives the check-scanning window: it connects to the scanner, receives each scanned check
 * through the IEpsonApiConsumer callbacks, and adds it to the shared Data resource that the XAML
 * grids and detail panels bind to. Scans start in NewScans; pressing Enter in the detail form
 * moves a finished scan to ReadyScans, and an upload sends ReadyScans one by one to CheckScanApi,
 * moving each success to UploadedScans. Scanner and web callbacks may arrive off the UI thread, so
 * UI work is marshalled through Dispatcher. Message boxes set HasMessageBox, and a login requested
 * while one is open is deferred through AfterMessageBox until it closes.
 */
using Epson;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaltaZo.Models;
using JaltaZo.WebApi;

namespace JaltaZo
{
    public partial class MainWindow : Window, IEpsonApiConsumer
    {
        /// <summary>
        /// Taken from the "data" XAML resource, so the bindings and this code share one instance.
        /// </summary>
        internal Models.Data data;
        private Epson.EpsonScanner scanner;
        /// <summary>
        /// Built once when the window is created and passed to every Configure call in
        /// ConnectScanner.
        /// </summary>
        private readonly Epson.EpsonScanner.Properties config = new()
        {
            ElectronicEndorseImage = Properties.Settings.Default.ElectronicEndorseImage
        };

        /// <summary>
        /// Matches any character other than a digit or '.', so a match means the typed text must be
        /// rejected.
        /// </summary>
        private readonly Regex currencyInput = new Regex("[^0-9\\.]+", RegexOptions.Compiled);
        private readonly Regex numericInput = new Regex("[^0-9]+", RegexOptions.Compiled);
        /// <summary>
        /// Action deferred until the open message box closes; it holds only one, so a later
        /// deferral replaces an earlier one.
        /// </summary>
        private Action AfterMessageBox;
        /// <summary>
        /// Null until the user picks a file under Log to File; until then WriteLog does nothing.
        /// </summary>
        private TextWriter logFile;
        private bool HasMessageBox
        {
            get => hasMessageBox; 
            set
            {
                hasMessageBox = value;
                // The pending action runs only when the flag is cleared, and it is cleared first
                // so that a deferred ShowLogin meeting another box can store itself again without
                // being run twice.
                if (!hasMessageBox && AfterMessageBox != null)
                {
                    var action = AfterMessageBox;
                    AfterMessageBox = null;
                    Dispatcher.Invoke(action);
                }
            }
        }
        private bool hasMessageBox;

        public MainWindow()
        {
            // Resource loading runs on the thread pool alongside the rest of the constructor and
            // is not awaited.
            Task.Run(App.LoadResources);

            InitializeComponent();

            // Must come after InitializeComponent, because the resource does not exist before
            // then.
            data = Resources["data"] as Data;
            data.PropertyChanged += Data_PropertyChanged;

            // The scanner is connected before the window is shown; the login dialog only appears
            // once Loaded fires.
            ConnectScanner();
            ShowOptions(true, false, false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowLogin();
        }

        private void btnCheckOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions(true, false, false);
        }

        /// <summary>
        /// Shows exactly the panels whose flags are true and sets each header's arrow to match; the
        /// three buttons always pass one true flag, so the panels behave like an accordion.
        /// </summary>
        private void ShowOptions(bool check, bool cash, bool pattern)
        {
            vwCheckOptions.Visibility = check ? Visibility.Visible : Visibility.Collapsed;
            vwCashOptions.Visibility = cash ? Visibility.Visible : Visibility.Collapsed;
            vwPatternOptions.Visibility = pattern ? Visibility.Visible : Visibility.Collapsed;

            btnCheckOptions.Content = check ? "▼  Check" : "▶  Check";
            btnCashOptions.Content = cash ? "▼  Cash" : "▶  Cash";
            btnPatternOptions.Content = pattern ? "▼  Pattern Match" : "▶  Pattern Match";
        }

        private void btnCashOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions(false, true, false);
        }

        private void btnPatternOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions(false, false, true);
        }

        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            // A scan first reconnects when the last reported status was off-line or no response.
            if (data.StatusFlags.OFF_LINE || data.StatusFlags.NO_RESPONSE)
            {
                ConnectScanner();
            }

            Log("Scanning...");
            data.Scanning = true;
            // Switches to the New tab, where CheckScanned will add the result.
            tcCheckLists.SelectedIndex = 0;
            scanner.Scan();
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // The button's caption doubles as a busy flag: while it reads "Uploading..." clicks
            // are ignored, so a second upload cannot start.
            if (btnUpload.Content as string == "Upload")
            {
                var window = new UploadWindow
                {
                    Owner = this
                };

                if (window.ShowDialog() == true)
                {
                    StartUpload(window.Value);
                }
            }
        }

        /// <summary>
        /// Uploads every ready scan on a worker thread, one at a time, into the given bundle. A
        /// bundle id of 0 lets the first server response decide the bundle for the rest of the run.
        /// </summary>
        private void StartUpload(int bundleId)
        {
            btnUpload.Content = "Uploading...";
            Task.Run(() =>
            {
                var complete = 0;
                var failed = 0;
                var count = data.ReadyScans.Count;

                // Walks from the last index down to 0, and waits on each upload before starting
                // the next.
                for (int i = count - 1; i >= 0; i--)
                {
                    var scan = data.ReadyScans[i];
                    scan.BundleId = bundleId;

                    CheckScanApi.Upload(scan, r =>
                    {
                        // With 0 from the dialog, the first response's Data.Id, say 42, replaces
                        // bundleId, so every later scan gets BundleId 42 at the assignment above;
                        // a response without data leaves it 0 for the next scan.
                        if (bundleId == 0)
                        {
                            bundleId = r.Data?.Id ?? 0;
                            scan.BundleId = bundleId;
                        }

                        Dispatcher.Invoke(() =>
                        {
                            // complete counts every answered upload, failed ones included;
                            // exceptions passed to the second callback increase neither count.
                            Log($"Uploaded {++complete} of {count}");

                            if (!r.Success)
                            {
                                ++failed;
                                Error(r.Data?.Data ?? $"Failed to upload scan: <{scan}>");
                                WriteLog(r.Message.ToString());
                                WriteLog(r.Data?.ToJson());
                            }
                            else
                            {
                                data.MoveToUploaded(scan);
                            }
                        });
                    },
                    e =>
                    {
                        Dispatcher.Invoke(() => Error(e.ToString()));
                    })
                    .Wait();
                }

                Dispatcher.Invoke(() =>
                {
                    var failedMsg = "";
                    if (failed > 0)
                    {
                        failedMsg = $"\r\n{failed} failed to upload";
                    }

                    // Shows Ready when anything failed, so the remaining scans are in view,
                    // otherwise Uploaded.
                    tcCheckLists.SelectedIndex = failed > 0 ? 1 : 2;

                    // Successes are complete minus failed: 5 answered with 1 failure gives "4
                    // scans were uploaded successfully." followed by "1 failed to upload".
                    var msg = complete - failed == 1
                        ? "1 scan was uploaded successfully."
                        : $"{complete - failed} scans were uploaded successfully.";
                    Message(msg + failedMsg, "Upload Status");
                });
            })
            .ContinueWith(t =>
            {
                // Runs whether the upload loop finished or threw, so the button always returns to
                // "Upload".
                Dispatcher.Invoke(() =>
                {
                    btnUpload.Content = "Upload";
                });
            });
        }

        /// <summary>
        /// Used both at start-up and for Sign Out. Cancelling the dialog closes the main window; a
        /// successful login records the user and reloads the check patterns into App.CheckPatterns.
        /// </summary>
        private void ShowLogin()
        {
            // A login asked for while a message box is open waits until HasMessageBox is cleared.
            if (HasMessageBox)
            {
                AfterMessageBox = ShowLogin;
                return;
            }

            var dialog = new LoginWindow
            {
                Owner = this
            };

            if (dialog.ShowDialog() == true)
            {
                data.LoginName = dialog.LoginName;
                data.LoginFirstLast = dialog.PersonName;
                data.LoginId = dialog.PersonId;
                Log("Logged in as " + data.LoginName);

                CheckScanApi.GetPatterns(p =>
                {
                    // The pattern list is replaced, not appended to, so signing out and back in
                    // does not duplicate entries.
                    App.CheckPatterns.Clear();
                    App.CheckPatterns.AddRange(p);
                    WriteLog($"Loaded {App.CheckPatterns.Count} check pattern(s)");
                },
                e =>
                {
                    Log($"Failed to load check patterns: {e}");
                });
            }
            else
            {
                Close();
            }
        }

        private void ShowSettings()
        {
            var dialog = new SettingsWindow
            {
                Owner = this,
            };

            // Only on OK is the scanner closed and reconnected, so a changed device name takes
            // effect.
            if (dialog.ShowDialog() == true)
            {
                Log("Settings updated");
                ConnectScanner();
            }
        }

        private void ConnectScanner()
        {
            // A new EpsonScanner replaces the old one, which is closed first, with a default device
            // name passed to Or when the setting is empty.
            scanner?.Close();
            scanner = new Epson.EpsonScanner(Properties.Settings.Default.DeviceName.Or("TM-S1000U"));
            scanner.SetConsumer(this);

            // "Ready to scan" is logged only when Configure reports success.
            if (scanner.Configure(config))
            {
                Log("Ready to scan");
            }
        }

        private void Data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When the selection changes, each MICR combo box is preselected with the match that
            // fits the scan's stored number.
            if (e.PropertyName == "SelectedItem")
            {
                var item = data.SelectedItem;
                if (item != null)
                {
                    // Routing uses Contains and account uses EndsWith; with no matching entry the
                    // combo box is cleared.
                    cbRoutingNumber.SelectedItem = item.MicrMatches?.FirstOrDefault(m => m?.Value.Contains(item.RoutingNumber) ?? false);
                    cbAccountNumber.SelectedItem = item.MicrMatches?.FirstOrDefault(m => m?.Value.EndsWith(item.AccountNumber) ?? false);
                    // Shortest match first, so check number "101" picks "101" rather than "5101",
                    // which also ends with it.
                    cbCheckNumber.SelectedItem = item.MicrMatches?.OrderBy(m => m?.Value.Length ?? 0).FirstOrDefault(m => m?.Value.EndsWith(item.CheckNumber) ?? false);
                }
            }
        }

        /// <summary>
        /// Shows the text in the status bar and also writes it to the log file.
        /// </summary>
        private void Log(string message)
        {
            data.Status = message;
            WriteLog(message);
        }

        private void Log(Exception e)
        {
            WriteLog(e.ToString());
        }
        private void WriteLog(string message)
        {
            // Each line is flushed after it is written; with no log file open the call does
            // nothing.
            logFile?.WriteLine(message ?? "null");
            logFile?.Flush();
        }

        /// <summary>
        /// Called when a scan run finishes; clears Scanning and reports the transaction number.
        /// </summary>
        public void Complete(int transactionNumber)
        {
            data.Scanning = false;
            Log($"Completed Scanning: {transactionNumber}");
        }

        public void Error(string message)
        {
            Error(message, "Error");
        }

        /// <summary>
        /// Error, Message and Warning all log the text first, then show it in a modal box.
        /// </summary>
        public void Error(string message, string title)
        {
            Log(message);
            ShowMessage(message, title, MessageBoxImage.Warning);
        }

        public void Message(string message, string title = "Message")
        {
            Log(title + ": " + message);
            ShowMessage(message, title, MessageBoxImage.Information);
        }

        public void Warning(string message)
        {
            Warning(message, "Warning");
        }

        public void Warning(string message, string title)
        {
            Log(message);
            ShowMessage(message, title, MessageBoxImage.Warning);
        }

        private void ShowMessage(string message, string title, MessageBoxImage icon)
        {
            // Until the window is visible, for example during construction, the message is queued
            // again on the dispatcher.
            if (!IsVisible)
            {
                Dispatcher.InvokeAsync(() => ShowMessage(message, title, icon));
                return;
            }

            // Invoke lets scanner and web callbacks on other threads show the box on the UI
            // thread; MessageBox.Show blocks, so HasMessageBox stays true exactly while it is
            // open.
            Dispatcher.Invoke(() =>
            {
                HasMessageBox = true;
                MessageBox.Show(this, message, title, MessageBoxButton.OK, icon);
                HasMessageBox = false;
            });
        }

        /// <summary>
        /// Receives one scanned check: both images become BitmapImages for binding before the
        /// drawing images are disposed.
        /// </summary>
        public void CheckScanned(System.Drawing.Image frontImage, System.Drawing.Image backImage, string micr, string ocr)
        {
            Dispatcher.Invoke(() =>
            {
                WriteLog("Scan: [" + micr + "] " + ocr);
                // MICR keeps only the trimmed text before the first '(', so "0123 456 (x)" becomes
                // "0123 456"; a null MICR becomes "".
                data.NewScans.Add(new CheckScan
                {
                    FrontImage = frontImage?.ToBitmapImage(),
                    BackImage = backImage?.ToBitmapImage(),
                    MicrData = (micr ?? "").Split("(")[0].Trim(),
                    OcrData = ocr
                });

                frontImage?.Dispose();
                backImage?.Dispose();
            });
        }

        /// <summary>
        /// Maps the driver's status bits onto StatusFlags; btnScan_Click reads OFF_LINE and
        /// NO_RESPONSE to decide whether to reconnect.
        /// </summary>
        public void SetDeviceStatus(com.epson.bank.driver.ASB status)
        {
            // offline is true for every status except ASB_NO_RESPONSE, and every flag below is
            // false when there is no response.
            var offline = status != com.epson.bank.driver.ASB.ASB_NO_RESPONSE;

            data.StatusFlags.NO_RESPONSE = !offline;
            data.StatusFlags.OFF_LINE = offline && Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_OFF_LINE);
            data.StatusFlags.COVER_OPEN = offline && Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_COVER_OPEN);
            data.StatusFlags.WAIT_PEPRT_EJECT = offline && Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_WAIT_PEPRT_EJECT);
            data.StatusFlags.MECHANICAL_ERR = offline && Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_MECHANICAL_ERR);
            data.StatusFlags.UNRECOVER_ERR = offline && Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_UNRECOVER_ERR);
            // From here the flags written with '!' are set when their bit is clear, not when it is
            // set.
            data.StatusFlags.PAPER_INTERMEDIATE = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_PAPER_INTERMEDIATE);
            data.StatusFlags.MAIN_NEAR_FULL = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_MAIN_NEAR_FULL);
            data.StatusFlags.EJECT_SENSOR_NO_PAPER = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_EJECT_SENSOR_NO_PAPER);
            data.StatusFlags.SUB_NEAR_FULL = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_SUB_NEAR_FULL);
            data.StatusFlags.SLIP_PAPER_SIZE = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_SLIP_PAPER_SIZE);
            data.StatusFlags.ASF_PAPER = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_ASF_PAPER);
            data.StatusFlags.STAMP_EXIST = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_STAMP_EXIST);
            data.StatusFlags.WAIT_INSERT = offline && Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_WAIT_INSERT);
            data.StatusFlags.FRANKING_SENSOR = offline && !Convert.ToBoolean(status & com.epson.bank.driver.ASB.ASB_FRANKING_SENSOR);
        }

        public void SetIqaResult(com.epson.bank.driver.MFIqaResult result)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Asks for confirmation only when New or Ready still hold scans; the prompt sets
            // HasMessageBox so deferred actions wait for it.
            if (data.NewScans.Count > 0 || data.ReadyScans.Count > 0)
            {
                HasMessageBox = true;
                var result = MessageBox.Show(
                    "You have check scans that have not been uploaded yet.\r\n\r\nAre you sure you want to exit without uploading?",
                    "Confirm Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                if (result == MessageBoxResult.No)
                {
                    // Answering No cancels the close and keeps all scans.
                    e.Cancel = true;
                    HasMessageBox = false;
                    return;
                }
                HasMessageBox = false;
            }

            // Clears the selection before the lists are emptied and closes the scanner before the
            // window goes.
            data.Blocking = true;
            data.SelectedItem = null;
            scanner.Close();
            data.NewScans.Clear();
            data.ReadyScans.Clear();
            data.UploadedScans.Clear();
        }

        private void dgNewScans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting in New or Ready makes the detail panels editable; only the Uploaded tab
            // turns editing off.
            data.SelectedItem = dgNewScans.SelectedItem as CheckScan;
            data.Editable = true;
        }

        private void dgReadyScans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            data.SelectedItem = dgReadyScans.SelectedItem as CheckScan;
            data.Editable = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Log("Cancelling...");
            // The cancel runs on a worker thread; the continuation logs "Ready" and clears
            // Blocking once CancelScan returns or throws.
            Task.Run(() =>
            {
                data.Blocking = true;
                data.Scanning = false;
                scanner.CancelScan();
            })
            .ContinueWith(t =>
            {
                Log("Ready");
                data.Blocking = false;
            });
        }

        private void tcCheckLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching tabs moves the shared selection to that grid's selected scan, so the
            // detail panels follow the visible list.
            switch (tcCheckLists.SelectedIndex)
            {
                case 0:
                    data.SelectedItem = dgNewScans.SelectedItem as CheckScan;
                    data.Editable = true;
                    break;

                case 1:
                    data.SelectedItem = dgReadyScans.SelectedItem as CheckScan;
                    data.Editable = true;
                    break;

                case 2:
                    data.SelectedItem = dgUploadedScans.SelectedItem as CheckScan;
                    data.Editable = false;
                    break;
            }
        }

        private void RequiresCurrencyInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled rejects the keystroke: typing "a" is blocked, while "5" or "."
            // passes.
            e.Handled = currencyInput.IsMatch(e.Text);
        }

        private void RequiresNumericInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = numericInput.IsMatch(e.Text);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings();
        }

        private void SignOut_Click(object sender, RoutedEventArgs e)
        {
            ShowLogin();
        }

        private void LogToFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                CreatePrompt = true,
                DefaultExt = ".txt",
                FileName = "TouchPoint-CheckScanner-Log.txt",
                Filter = "Text files|*.txt",
                OverwritePrompt = true,
                ValidateNames = true,
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // From here on WriteLog writes to this file, the earlier one being closed.
                    // Synchronized, so lines from several threads are written one at a time.
                    logFile?.Dispose();
                    logFile = null;
                    logFile = TextWriter.Synchronized(File.CreateText(dialog.FileName));
                }
                catch (Exception ex)
                {
                    Error("Failed to create the log file\r\n\r\n" + ex.Message);
                }
            }
        }

        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // Empties only the list on the current tab.
            switch (tcCheckLists.SelectedIndex)
            {
                case 0:
                    data.NewScans.Clear();
                    break;

                case 1:
                    data.ReadyScans.Clear();
                    break;

                case 2:
                    data.UploadedScans.Clear();
                    break;
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            App.StartHelp();
        }

        private void DetailForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter saves the current scan and advances to the next one.
            if (e.Key == Key.Enter || e.Key == Key.LineFeed)
            {
                // The boxes write to the scan when they lose focus, so the typed text is taken
                // first.
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                NextCheckScan();
            }
        }

        /// <summary>
        /// Applies the chosen MICR match to the field of the combo box that fired, then rebuilds
        /// the suggested bank pattern from all three choices.
        /// </summary>
        private void MicrNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (data.SelectedItem == null)
            {
                return;
            }

            var routing = cbRoutingNumber.SelectedItem as Match;
            var account = cbAccountNumber.SelectedItem as Match;
            var check = cbCheckNumber.SelectedItem as Match;
            var cb = sender as ComboBox;

            if (cb.Name == "cbRoutingNumber" && routing != null && routing.Value.HasValue())
            {
                data.SelectedItem.RoutingNumber = routing.Value;
                // Looks up the bank by the exact routing value, then with leading zeros removed,
                // so "012345678" also finds "12345678".
                if (App.RoutingNumbers.TryGetValue(routing.Value, out var bank)
                 || App.RoutingNumbers.TryGetValue(routing.Value.TrimStart('0'), out bank))
                {
                    txtBankName.Text = bank;
                }
            }

            if (cb.Name == "cbAccountNumber" && account != null && account.Value.HasValue())
            {
                data.SelectedItem.AccountNumber = account.Value;
            }

            if (cb.Name == "cbCheckNumber"
                && check != null && check.Value.HasValue())
            {
                data.SelectedItem.CheckNumber = check.Value;
            }

            var micr = data.SelectedItem.MicrData;
            // The pattern is built only when StringExtensions.All accepts all four values.
            if (StringExtensions.All(new[] { routing?.Value, account?.Value, check?.Value, micr }))
            {
                // Runs of spaces become \s*, then every occurrence of each value is replaced by a
                // named group: MICR "111 222 333" with routing 111, account 222 and check 333
                // becomes ^(?<routing>[0-9]+)\s*(?<account>[0-9\-]+)\s*(?<check>[0-9]+)$.
                micr = Regex.Replace(micr, " +", "\\s*")
                            .Replace(routing.Value, "(?<routing>[0-9]+)")
                            .Replace(account.Value, "(?<account>[0-9\\-]+)")
                            .Replace(check.Value, "(?<check>[0-9]+)");

                txtPattern.Text = "^" + micr + "$";
            }
        }

        private void btnSavePattern_Click(object sender, RoutedEventArgs e)
        {
            var bank = txtBankName.Text;
            var pattern = txtPattern.Text;

            // An invalid pattern is ignored without a message.
            if (pattern.IsValidRegex())
            {
                btnSavePattern.IsEnabled = false;
                // The pattern is added locally right away, before the server confirms it, and
                // taken out again when the server does not store it.
                var entry = new[] { bank, pattern };
                App.CheckPatterns.Add(entry);

                CheckScanApi.AddPattern(bank, pattern, r =>
                {
                    if (!r.Success)
                    {
                        App.CheckPatterns.Remove(entry);
                        Error(r.Data?.Data ?? "Failed to save the check pattern");
                        return;
                    }

                    WriteLog("Added check pattern " + bank + ": " + pattern);
                    Dispatcher.Invoke(() =>
                    {
                        txtBankName.Text = "";
                        txtPattern.Text = "";
                    });
                },
                ex =>
                {
                    App.CheckPatterns.Remove(entry);
                    Error($"Add check pattern failed: {ex}");
                })
                .ContinueWith(t =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        btnSavePattern.IsEnabled = true;
                    });
                });
            }
        }

        private void NextCheckScan()
        {
            if (data.SelectedItem != null)
            {
                var currScan = data.SelectedItem;
                // The next item is chosen while the current scan is still in its list;
                // SelectNextIn does nothing for the list that does not hold it.
                SelectNextIn(dgNewScans, data.NewScans, currScan);
                SelectNextIn(dgReadyScans, data.ReadyScans, currScan);

                // Only a scan that passes IsReady moves to Ready; the Ready total is recalculated
                // either way.
                if (currScan.IsReady())
                {
                    data.MoveToReady(currScan);
                }

                data.ReadyScans.CalculateTotal();
            }

        }

        /// <summary>
        /// Selects the item after the given one, wrapping to the first: with 3 scans and the
        /// current at index 2, index 0 is chosen. Focus then goes to whichever amount box is
        /// hit-test visible, with its text selected.
        /// </summary>
        private void SelectNextIn(DataGrid grid, System.Collections.ObjectModel.ObservableCollection<CheckScan> scans, CheckScan item)
        {
            var index = scans.IndexOf(item);
            if (index >= 0)
            {
                if (++index >= scans.Count)
                {
                    index = 0;
                }
                if (index < scans.Count)
                {
                    grid.SelectedItem = data.SelectedItem = scans[index];

                    Dispatcher.Invoke(() =>
                    {
                        if (txtCheckAmount.IsHitTestVisible)
                        {
                            txtCheckAmount.Focus();
                            txtCheckAmount.SelectAll();
                        }
                        else if (txtCashAmount.IsHitTestVisible)
                        {
                            txtCashAmount.Focus();
                            txtCashAmount.SelectAll();
                        }
                    });
                }
            }
        }

        private void ToggleImage_Click(object sender, RoutedEventArgs e)
        {
            // Either button flips the view; the bold button marks the side now shown.
            var showBack = vbBackImage.Visibility == Visibility.Visible;
            vbBackImage.Visibility = showBack ? Visibility.Hidden : Visibility.Visible;
            vbFrontImage.Visibility = showBack ? Visibility.Visible : Visibility.Hidden;
            toggleBack.FontWeight = showBack ? FontWeights.Normal : FontWeights.Bold;
            toggleFront.FontWeight = showBack ? FontWeights.Bold : FontWeights.Normal;
        }

        private void TextBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Select-all is delayed 100 ms so it runs after the focusing mouse or key event has
            // finished.
            SetTimeout(() => (sender as TextBox)?.SelectAll(), 100);
        }

        /// <summary>
        /// Waits on a pool thread, then runs the action on the UI thread.
        /// </summary>
        private Task SetTimeout(Action value, int delayInMilliseconds)
        {
            return Task.Run(() =>
            {
                Task.Delay(delayInMilliseconds).Wait();
                try
                {
                    Dispatcher.Invoke(value);
                }
                catch (OperationCanceledException)
                { }
            });
        }

    }
}
