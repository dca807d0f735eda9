/*
 * Holds one scanned cheque and derives its banking fields from the raw magnetic line. Setting
 * MicrData starts parsing: the configured bank patterns are tried first, then, depending on the
 * three extracted fields, a positional fallback over the digit runs. Setting routing, account or
 * cheque number recomputes the bank name, Summary and Incomplete, while Amount and BundleId
 * recompute Summary2, each raising change notifications for binding. Dispose deletes the image
 * files behind both bitmaps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

namespace JaltaZo.Models;

internal class CheckScan : INotifyPropertyChanged, IDisposable
{
    private BitmapImage frontImage;
    private BitmapImage backImage;
    private string micrData;
    private string ocrData;
    private decimal amount;
    private int bundleId;
    private bool badMicrRead;
    /// <summary>
    /// Digit-and-dash runs from the magnetic line, with Match.Empty inserted at index 0 so the
    /// first real run sits at index 1.
    /// </summary>
    private List<Match> micrMatches;
    private bool incomplete;
    private string accountNumber = "";
    private string bankName = "";
    private string routingNumber = "";
    private string checkNumber = "";
    private string notes = "";
    private string summary = "";
    private string summary2 = "";

    public event PropertyChangedEventHandler PropertyChanged;

    public BitmapImage FrontImage
    {
        get => frontImage;
        set => SetField(ref frontImage, value);
    }

    public BitmapImage BackImage
    {
        get => backImage;
        set => SetField(ref backImage, value);
    }

    public string MicrData
    {
        get => micrData;
        set
        {
            // Null becomes an empty string, and parsing runs again on every set, even when the
            // value is unchanged. A changed line first drops the numbers taken from the old one.
            if (micrData != null && micrData != (value ?? ""))
            {
                RoutingNumber = AccountNumber = CheckNumber = "";
            }

            SetField(ref micrData, value ?? "");
            ParseMicr();
        }
    }

    public string OcrData
    {
        get => ocrData;
        set => SetField(ref ocrData, value ?? "");
    }

    public string AccountNumber
    {
        get => accountNumber;
        set
        {
            // Dashes are stripped, so a run such as 123-456 is stored as 123456.
            SetField(ref accountNumber, (value ?? "").Replace("-", ""));
            UpdateSummary();
            UpdateIncomplete();
        }
    }

    public string BankName
    {
        get => bankName;
        set => SetField(ref bankName, value ?? "");
    }

    public string RoutingNumber
    {
        get => routingNumber;
        set
        {
            SetField(ref routingNumber, value ?? "");
            UpdateSummary();
            UpdateIncomplete();
        }
    }

    public string CheckNumber
    {
        get => checkNumber;
        set
        {
            SetField(ref checkNumber, value ?? "");
            UpdateIncomplete();
        }
    }

    public string Notes
    {
        get => notes;
        set => SetField(ref notes, value ?? "");
    }

    public decimal Amount
    {
        get => amount;
        set
        {
            SetField(ref amount, value);
            UpdateSummary2();
        }
    }

    public string Summary
    {
        get => summary;
        set => SetField(ref summary, value);
    }

    public string Summary2
    {
        get => summary2;
        set => SetField(ref summary2, value);
    }

    public int BundleId
    {
        get => bundleId;
        set
        {
            SetField(ref bundleId, value);
            UpdateSummary2();
        }
    }

    public bool Incomplete
    {
        get => incomplete;
        set => SetField(ref incomplete, value);
    }

    public bool BadMicrRead
    {
        get => badMicrRead;
        private set
        {
            SetField(ref badMicrRead, value);
            // GoodMicrRead is computed, so its change has to be announced explicitly.
            OnPropertyChanged("GoodMicrRead");
        }
    }

    public bool GoodMicrRead => !badMicrRead;

    public List<Match> MicrMatches
    {
        get => micrMatches;
        set => SetField(ref micrMatches, value);
    }

    public bool IsReady()
    {
        return amount > decimal.Zero;
    }

    private void ParseMicr()
    {
        if (micrData.HasValue())
        {
            BadMicrRead = micrData.Contains('?');
            // Example: the line t123456789t 0012-345o 1042 gives the runs 123456789, 0012-345 and
            // 1042, stored after the empty entry at index 0.
            MicrMatches = Regex.Matches(micrData, "([0-9\\-]+)").ToList();
            MicrMatches.Insert(0, Match.Empty);

            if (micrData.Contains('?'))
            {
                // never extract in-complete data from micr reader
                return;
            }

            int i = 0;

            // Every pattern is tried in order, and a later match overwrites fields set by an
            // earlier one. A bad regex or a short entry throws and is skipped by the empty catch;
            // i has already advanced, so the loop still ends.
            while (App.CheckPatterns.Count > i)
            {
                try
                {
                    string[] pattern = App.CheckPatterns[i++];
                    var regex = new Regex(pattern[1]);

                    if (regex.IsMatch(micrData))
                    {
                        Match match = regex.Match(micrData);

                        if (match.Success)
                        {
                            // Only the named groups routing, account and check are read, and each
                            // assignment goes through the property setters so the summaries and
                            // Incomplete update.
                            if (match.Groups.TryGetValue("routing", out var group))
                            {
                                RoutingNumber = group.Value;
                            }

                            if (match.Groups.TryGetValue("account", out group))
                            {
                                AccountNumber = group.Value;
                            }

                            if (match.Groups.TryGetValue("check", out group))
                            {
                                CheckNumber = group.Value;
                            }

                            BankName = pattern[0].Or(BankName);
                        }
                    }
                }
                catch
                {
                }
            }

            if (!new[] { routingNumber, accountNumber, checkNumber }.All())
            {
                // The list still holds the empty first entry, and each step below removes the
                // value it claims, so later steps choose from what is left.
                var list = MicrMatches.Select(m => m.Value).ToList();

                ParseRoutingNumber(list);
                ParseAccountNumber(list);
                ParseCheckNumber(list);
            }
        }
    }

    private void ParseRoutingNumber(List<string> list)
    {
        if (!RoutingNumber.HasValue())
        {
            // Takes the first run that is a known routing number as written or with its leading
            // zeros removed; if none is, the setter stores an empty string.
            RoutingNumber = list.FirstOrDefault(s =>
                App.RoutingNumbers.ContainsKey(s.TrimStart('0')) ||
                App.RoutingNumbers.ContainsKey(s));
        }

        list.Remove(RoutingNumber);
    }

    private void ParseAccountNumber(List<string> list)
    {
        // if check card micr reader, account range (on o's) may be top
        Match match = Regex.Match(micrData, "[o\\s]([0-9\\-]+)o");
        // An account already taken from a pattern is kept, as routing and check are.
        string text = AccountNumber;

        if (!text.HasValue() && match.Success)
        {
            // Groups[0] is the whole match, so the surrounding o or space is removed by Replace
            // and Trim, and the candidate is kept only if it is still an unclaimed run.
            text = match.Groups[0].Value.Replace("o", "").Trim();

            if (!list.Contains(text))
            {
                text = "";
            }
        }

        if (!text.HasValue())
        {
            // find largest value in sequence
            text = list.OrderByDescending(s => s.Length).FirstOrDefault();
        }

        if (text.HasValue())
        {
            AccountNumber = text;
        }

        list.Remove(text);
    }

    private void ParseCheckNumber(List<string> list)
    {
        // handle check cards micr reader reads. item range (between o's) may be on the bottom
        Match match = Regex.Match(micrData, "(o*[0-9]+o*)$");

        if (!CheckNumber.HasValue() && match.Success)
        {
            // Example: a line ending in o0001042o yields 0001042, which is stored as 1042 because
            // that run is still in the list.
            string text = match.Groups[0].Value.Replace("o", "").Trim();

            if (list.Contains(text))
            {
                CheckNumber = text.TrimStart('0');
            }
        }

        // The longest remaining run is taken, which can be the empty first entry when nothing else
        // is left.
        if (!CheckNumber.HasValue() && list.Count > 0)
        {
            // find largest value in sequence
            CheckNumber = list.OrderByDescending(e => e.Length).First();
        }

        list.Remove(CheckNumber);
    }

    private void UpdateIncomplete()
    {
        Incomplete = !CheckNumber.HasValue() || !AccountNumber.HasValue() || !RoutingNumber.HasValue();
    }

    private void UpdateSummary()
    {
        // The bank name is looked up by the exact routing number first, then with leading zeros
        // removed; if neither is found it becomes Unknown Bank.
        if (App.RoutingNumbers.TryGetValue(RoutingNumber, out var value) ||
            App.RoutingNumbers.TryGetValue(RoutingNumber.TrimStart('0'), out value))
        {
            BankName = value;
        }
        else
        {
            BankName = "Unknown Bank";
        }

        Summary = "R" + RoutingNumber.Last4() + " - A" + AccountNumber.Last4();
    }

    private void UpdateSummary2()
    {
        var text = "";

        // Example: an amount of 25.50 in bundle 12 gives "$25.50 - 12" under a US culture; a zero
        // amount leaves Summary2 empty even when a bundle is set.
        if (amount > decimal.Zero)
        {
            text = $"{amount:C}";

            if (bundleId > 0)
            {
                text += $" - {bundleId}";
            }
        }

        Summary2 = text;
    }

    internal string ToJson()
    {
        // An anonymous type, so the JSON names are amount, notes, routing, account, number, front
        // and back, with both images turned into text by GetBase64String.
        return JsonSerializer.Serialize(new
        {
            amount,
            notes,
            routing = routingNumber,
            account = accountNumber,
            number = checkNumber,
            front = frontImage.GetBase64String(),
            back = backImage.GetBase64String()
        });
    }

    public override string ToString()
    {
        return $"{amount:C}, {checkNumber}, {Summary}";
    }

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    protected void SetField<T>(
        ref T field,
        T value,
        [CallerMemberName]
        string propertyName = null)
    {
        // Equal values return early, so an unchanged assignment raises no change event.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        OnPropertyChanged(propertyName);
    }

    public void Dispose()
    {
        // Each path is read before its field is cleared, and the file is then deleted through
        // App.DeleteFile. Bitmaps without a UriSource are left alone, and no change events are
        // raised here.
        if (backImage?.UriSource != null)
        {
            string localPath = backImage.UriSource.LocalPath;
            backImage = null;
            App.DeleteFile(localPath);
        }

        if (frontImage?.UriSource != null)
        {
            string localPath = frontImage.UriSource.LocalPath;
            frontImage = null;
            App.DeleteFile(localPath);
        }
    }
}
