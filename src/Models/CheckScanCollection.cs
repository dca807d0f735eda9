/*
 * Observable list of scans that keeps a display Label built from its name, item count and total
 * amount. Only the named constructor subscribes to recalculate on collection changes. Clearing
 * disposes every scan, which deletes its image files.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;

namespace JaltaZo.Models;

internal class CheckScanCollection: ObservableCollection<CheckScan>
{
    string label;
    string name = "";

    public CheckScanCollection()
    {
    }

    public CheckScanCollection(string name)
    {
        this.name = name;

        CollectionChanged += OnCollectionChanged;
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        CalculateTotal();
    }

    public void CalculateTotal()
    {
        var total = this.Sum(s => s.Amount);
        // Example: a collection named Pending holding three scans that total 150 is labelled
        // Pending (3: $150.00); with a zero total it is Pending (3), and when empty just Pending.
        var totalText = total > decimal.Zero ? $": {total:C}" : "";
        Label = this.Count > 0 ? $"{name} ({this.Count}{totalText})" : name;
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
        {
            item.Dispose();
        }

        base.ClearItems();
    }

    public string Label
    {
        get => label ?? name;
        set {
            label = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));
        }
    }
}
