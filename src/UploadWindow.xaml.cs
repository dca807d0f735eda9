/*
 * Lets the user choose the bundle that scans go into. On load or refresh it fetches bundles from
 * the server, then switches to the UI thread to rebuild the list, always putting a placeholder
 * with Id 0 first for creating a new bundle. The window stays disabled while the request is
 * pending, and the chosen Id is read from Value after the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using JaltaZo.WebApi;

namespace JaltaZo;

/// <summary>
/// Interaction logic for UploadWindow.xaml
/// </summary>
public partial class UploadWindow : Window
{
    /// <summary>
    /// Bundle Id the user picked, where 0 is the create-new placeholder.
    /// </summary>
    public int Value { get; private set; }

    public ObservableCollection<Bundle> Bundles = new();

    public UploadWindow()
    {
        InitializeComponent();

        listView.ItemsSource = Bundles;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadBundles();
    }

    private void LoadBundles()
    {
        Enabled(false);

        CheckScanApi.GetBundles(r =>
        {
            // Runs on the HTTP continuation thread, so the bound collection is only changed inside
            // Dispatcher.Invoke below.
            // A failed status or an unreadable body gives no list, which is told like a network
            // error.
            List<Bundle> bundles = r.Data?.ReadData<List<Bundle>>();

            Dispatcher.Invoke(() =>
            {
                if (bundles == null)
                {
                    Enabled(true);
                    MessageBox.Show(this, "The server did not return the bundles", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Bundles.Clear();
                Bundles.Add(new() { Id = 0, Type = "(Create a new bundle)" });

                foreach (Bundle b in bundles)
                {
                    Bundles.Add(b);
                }

                listView.SelectedIndex = 0;
                Enabled(true);
            });
        }, (Exception e) =>
        {
            Dispatcher.Invoke(() =>
            {
                Enabled(true);
                MessageBox.Show(this, "A network error occurred while getting bundles", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        });
    }

    private void Enabled(bool enable)
    {
        IsEnabled = enable;
    }

    private void Upload_Click(object sender, RoutedEventArgs e)
    {
        if (listView.SelectedItem != null)
        {
            Value = (listView.SelectedItem as Bundle).Id;
            DialogResult = true;
        }

        Close();
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        LoadBundles();
    }
}
