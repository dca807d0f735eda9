/*
 * Stand-in for the bank-device scanner's driver, which no registry serves: a plain replacement
 * that lets the program run without the device. It answers only to the scanner's model names,
 * and a feed hands over the checks written one MICR line a line in checks.txt beside the program
 * (lines starting with # are notes).
 * Failures are thrown as exceptions with a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace com.epson.bank.driver;

/// <summary>
/// The device's status bits. ASB_NO_RESPONSE stands apart from them: the device did not answer.
/// </summary>
[Flags]
public enum ASB
{
    ASB_OFF_LINE = 1 << 0,
    ASB_COVER_OPEN = 1 << 1,
    ASB_WAIT_PEPRT_EJECT = 1 << 2,
    ASB_MECHANICAL_ERR = 1 << 3,
    ASB_UNRECOVER_ERR = 1 << 4,
    ASB_PAPER_INTERMEDIATE = 1 << 5,
    ASB_MAIN_NEAR_FULL = 1 << 6,
    ASB_EJECT_SENSOR_NO_PAPER = 1 << 7,
    ASB_SUB_NEAR_FULL = 1 << 8,
    ASB_SLIP_PAPER_SIZE = 1 << 9,
    ASB_ASF_PAPER = 1 << 10,
    ASB_STAMP_EXIST = 1 << 11,
    ASB_WAIT_INSERT = 1 << 12,
    ASB_FRANKING_SENSOR = 1 << 13,
    ASB_NO_RESPONSE = 1 << 30,
}

/// <summary>
/// The image-quality result of one scanned check.
/// </summary>
public class MFIqaResult
{
}

public class BNKLib
{
    private static readonly string[] Models = { "TM-S1000U", "TM-S1000", "TM-S2000U", "TM-S2000", "TM-S9000U", "TM-S9000" };
    private static int transactionNumber;
    private string device;
    private string[] checks = Array.Empty<string>();
    private int next;
    private volatile bool cancelled;

    internal string EndorseImage { get; private set; } = "";

    /// <summary>
    /// The MICR line of the check in the feed now.
    /// </summary>
    internal string Micr { get; private set; } = "";

    public void Open(string deviceName)
    {
        if (!Models.Contains(deviceName))
        {
            throw new IOException("no device answers to this name");
        }

        device = deviceName;
    }

    public ASB GetStatus()
    {
        return device == null ? ASB.ASB_NO_RESPONSE : default;
    }

    public void SetEndorseImage(string path)
    {
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"The endorsement image {path} was not found.");
        }

        EndorseImage = path;
    }

    public void StartFeed()
    {
        if (device == null)
        {
            throw new IOException("The scanner is not open.");
        }

        checks = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "checks.txt"))
            .Where(line => line.Trim() != "" && !line.StartsWith('#'))
            .ToArray();
        next = 0;
        cancelled = false;
    }

    /// <summary>
    /// Feeds the next check, taking half a second as the device does; false when the feed is
    /// empty or was cancelled.
    /// </summary>
    public bool FeedNext(out string micr, out string ocr, out MFIqaResult iqa)
    {
        micr = ocr = null;
        iqa = null;

        Thread.Sleep(500);

        if (next >= checks.Length || cancelled)
        {
            return false;
        }

        Micr = micr = ocr = checks[next++].Trim();
        iqa = new MFIqaResult();

        return true;
    }

    public void CancelFeed()
    {
        cancelled = true;
    }

    public int EndFeed()
    {
        return Interlocked.Increment(ref transactionNumber);
    }

    public void Close()
    {
        cancelled = true;
        device = null;
    }
}
