/*
 * Edits the one scanner device name setting: the constructor loads the saved user value into the
 * editable combo box, Save writes and persists it, and both buttons close the dialog with a
 * matching result.
 */
using System.Windows;

namespace JaltaZo;

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();

        cbDeviceName.Text = Properties.Settings.Default.DeviceName;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        Properties.Settings.Default.DeviceName = cbDeviceName.Text;
        Properties.Settings.Default.Save();
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
