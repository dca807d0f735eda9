/*
 * The window's shared state, created as the "data" resource in MainWindow.xaml: the signed-in
 * person, the status text, the scanning and editing flags, the selected scan, the three scan
 * lists and the scanner's last reported status. Scans move from New to Ready to Uploaded.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JaltaZo.Models;

/// <summary>
/// Each backing field below is written only through SetField, so every change to it raises
/// PropertyChanged.
/// </summary>
internal class Data : INotifyPropertyChanged
{
    private string loginName;
    private string loginFirstLast;
    private int loginId;
    private string status;
    private bool scanning;
    private bool blocking;
    private bool editable;
    private CheckScan selectedItem;

    public event PropertyChangedEventHandler PropertyChanged;

    public string LoginName
    {
        get => loginName;
        set => SetField(ref loginName, value);
    }

    public string LoginFirstLast
    {
        get => loginFirstLast;
        set => SetField(ref loginFirstLast, value);
    }

    public int LoginId
    {
        get => loginId;
        set => SetField(ref loginId, value);
    }

    public string Status
    {
        get => status;
        set => SetField(ref status, value);
    }

    public bool Scanning
    {
        get => scanning;
        set => SetField(ref scanning, value);
    }

    public bool Blocking
    {
        get => blocking;
        set => SetField(ref blocking, value);
    }

    public bool Editable
    {
        get => editable;
        set => SetField(ref editable, value);
    }

    public CheckScan SelectedItem
    {
        get => selectedItem;
        set => SetField(ref selectedItem, value);
    }

    /// <summary>
    /// The string given to each list names it in its Label; DataTests shows "New" for an empty list
    /// and "Ready (2: $30.00)" once scans of 10 and 20 are in it.
    /// </summary>
    public CheckScanCollection NewScans { get; } = new("New");

    public CheckScanCollection ReadyScans { get; } = new("Ready");

    public CheckScanCollection UploadedScans { get; } = new("Uploaded");

    public DeviceStatusFlags StatusFlags { get; } = new();

    /// <summary>
    /// Removal decides the move. A scan not found in NewScans is left where it is, so a second
    /// call, or a call on a Ready scan, adds no duplicate to ReadyScans. Moved scans go to the end
    /// of ReadyScans in call order.
    /// </summary>
    public void MoveToReady(CheckScan scan)
    {
        if (NewScans.Remove(scan))
        {
            ReadyScans.Add(scan);
        }
    }

    /// <summary>
    /// This follows the same rule one step on: only a scan found in ReadyScans reaches
    /// UploadedScans.
    /// </summary>
    public void MoveToUploaded(CheckScan scan)
    {
        if (ReadyScans.Remove(scan))
        {
            UploadedScans.Add(scan);
        }
    }

    /// <summary>
    /// CallerMemberName supplies the property name, so each setter passes none. A value equal to
    /// the current one under T's default equality returns before any event is raised, so bindings
    /// hear only of real changes.
    /// </summary>
    protected void SetField<T>(
        ref T field,
        T value,
        [CallerMemberName]
        string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The scanner's last reported status, one flag a status bit, written by SetDeviceStatus.
    /// </summary>
    internal class DeviceStatusFlags
    {
        public bool NO_RESPONSE;
        public bool OFF_LINE;
        public bool COVER_OPEN;
        public bool WAIT_PEPRT_EJECT;
        public bool MECHANICAL_ERR;
        public bool UNRECOVER_ERR;
        public bool PAPER_INTERMEDIATE;
        public bool MAIN_NEAR_FULL;
        public bool EJECT_SENSOR_NO_PAPER;
        public bool SUB_NEAR_FULL;
        public bool SLIP_PAPER_SIZE;
        public bool ASF_PAPER;
        public bool STAMP_EXIST;
        public bool WAIT_INSERT;
        public bool FRANKING_SENSOR;
    }
}
