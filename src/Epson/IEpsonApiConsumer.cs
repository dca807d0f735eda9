/*
 * The callbacks through which EpsonScanner hands its results to the window that scans: each
 * scanned check with its images and read lines, its image-quality result, the device's status,
 * the end of a scan and any driver failure as text. They may arrive off the UI thread.
 */
using System.Drawing;
using com.epson.bank.driver;

namespace Epson;

public interface IEpsonApiConsumer
{
    void CheckScanned(Image frontImage, Image backImage, string micr, string ocr);

    void SetIqaResult(MFIqaResult result);

    void SetDeviceStatus(ASB status);

    void Complete(int transactionNumber);

    void Error(string message);
}
