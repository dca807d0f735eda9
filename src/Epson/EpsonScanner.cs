/*
 * The program's side of the bank-device scanner. Configure opens the named device, hands it the
 * endorsement image and reports its status; Scan feeds the checks on a worker thread and hands
 * each one to the consumer, then the transaction number; CancelScan stops the feed and Close
 * releases the device. Driver failures reach the consumer as Error text, never as exceptions.
 */
using System;
using System.Threading.Tasks;
using com.epson.bank.driver;
using Epson.TWAIN.DSPort;

namespace Epson;

public class EpsonScanner
{
    public class Properties
    {
        /// <summary>
        /// Path of the image printed on the back of each check; empty for none.
        /// </summary>
        public string ElectronicEndorseImage { get; set; } = "";
    }

    private readonly string deviceName;
    private readonly BNKLib device = new();
    private IEpsonApiConsumer consumer;

    public EpsonScanner(string deviceName)
    {
        this.deviceName = deviceName;
    }

    public void SetConsumer(IEpsonApiConsumer consumer)
    {
        this.consumer = consumer;
    }

    /// <summary>
    /// Returns true when the device answers and is on-line.
    /// </summary>
    public bool Configure(Properties properties)
    {
        try
        {
            device.Open(deviceName);
        }
        catch (Exception e)
        {
            consumer.Error($"The scanner {deviceName} did not respond: {e.Message}");
            consumer.SetDeviceStatus(ASB.ASB_NO_RESPONSE);
            return false;
        }

        try
        {
            if (!string.IsNullOrEmpty(properties.ElectronicEndorseImage))
            {
                device.SetEndorseImage(properties.ElectronicEndorseImage);
            }
        }
        catch (Exception e)
        {
            consumer.Error(e.Message);
        }

        var status = device.GetStatus();
        consumer.SetDeviceStatus(status);

        return status != ASB.ASB_NO_RESPONSE && !status.HasFlag(ASB.ASB_OFF_LINE);
    }

    public void Scan()
    {
        // The feed runs on a worker thread so that CancelScan can stop it.
        Task.Run(() =>
        {
            try
            {
                var images = new ImagePort(device);
                device.StartFeed();

                while (device.FeedNext(out var micr, out var ocr, out var iqa))
                {
                    consumer.CheckScanned(images.Front(), images.Back(), micr, ocr);
                    consumer.SetIqaResult(iqa);
                }

                consumer.Complete(device.EndFeed());
            }
            catch (Exception e)
            {
                consumer.Error(e.Message);
                consumer.SetDeviceStatus(device.GetStatus());
            }
        });
    }

    public void CancelScan()
    {
        device.CancelFeed();
    }

    public void Close()
    {
        device.Close();
    }
}
