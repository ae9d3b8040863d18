using System;

/// <summary>
/// A QR scanner a scan screen drives: it reports each scanned code, can be paused and hidden,
/// and keeps the time of its last accepted scan.
/// </summary>
public interface IQRScanner
{
    Action<string> OnCodeScanned { get; set; }
    DateTime LastCheck { get; set; }
    void SetPause(bool paused);
    void SetActive(bool active);
}
