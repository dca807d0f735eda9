/*
 * Checks that Data moves scans from New to Ready to Uploaded in call order and that each list's
 * Label follows its count and total.
 */
using System.Globalization;
using JaltaZo.Models;
using Xunit;

namespace JaltaZo.Tests;

public class DataTests
{
    [Fact]
    public void ScansMoveFromNewToReadyToUploadedAndTheLabelsFollow()
    {
        // The culture is fixed to en-US so that the label totals format as $30.00 on any machine.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        var data = new Data();
        var first = new CheckScan { Amount = 10m };
        var second = new CheckScan { Amount = 20m };
        data.NewScans.Add(first);
        data.NewScans.Add(second);

        data.MoveToReady(first);
        data.MoveToReady(second);

        Assert.Empty(data.NewScans);
        Assert.Equal(new[] { first, second }, data.ReadyScans);
        Assert.Equal("New", data.NewScans.Label);
        Assert.Equal("Ready (2: $30.00)", data.ReadyScans.Label);

        data.MoveToUploaded(first);

        Assert.Equal(new[] { second }, data.ReadyScans);
        Assert.Equal(new[] { first }, data.UploadedScans);
        Assert.Equal("Ready (1: $20.00)", data.ReadyScans.Label);
        Assert.Equal("Uploaded (1: $10.00)", data.UploadedScans.Label);
    }
}
