using System.Collections.Generic;
using System.Drawing;
using com.epson.bank.driver;
using Epson;
using Xunit;

namespace JaltaZo.Tests;

public class EpsonScannerTests
{
    private class Consumer : IEpsonApiConsumer
    {
        public readonly List<string> Errors = new();
        public readonly List<ASB> Statuses = new();

        public void CheckScanned(Image frontImage, Image backImage, string micr, string ocr) { }
        public void SetIqaResult(MFIqaResult result) { }
        public void SetDeviceStatus(ASB status) => Statuses.Add(status);
        public void Complete(int transactionNumber) { }
        public void Error(string message) => Errors.Add(message);
    }

    [Fact]
    public void AnUnknownDeviceDoesNotRespond()
    {
        var consumer = new Consumer();
        var scanner = new EpsonScanner("NO-SUCH-DEVICE");
        scanner.SetConsumer(consumer);

        // Open throws for a name outside the model list, so Configure reports one error naming the
        // device and one ASB_NO_RESPONSE status, then returns false.
        Assert.False(scanner.Configure(new EpsonScanner.Properties()));
        Assert.Contains("NO-SUCH-DEVICE", Assert.Single(consumer.Errors));
        Assert.Equal(ASB.ASB_NO_RESPONSE, Assert.Single(consumer.Statuses));
    }

    [Fact]
    public void TheDefaultModelIsReady()
    {
        var consumer = new Consumer();
        var scanner = new EpsonScanner("TM-S1000U");
        scanner.SetConsumer(consumer);

        Assert.True(scanner.Configure(new EpsonScanner.Properties()));
        Assert.Empty(consumer.Errors);
        Assert.False(Assert.Single(consumer.Statuses).HasFlag(ASB.ASB_NO_RESPONSE));
    }
}
