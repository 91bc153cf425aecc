/*
 * Carries a scan's text in event arguments and defines the contract for views that take scan
 * results; PopupDialog calls OnAppearing on such content when it appears.
 */
using System;

namespace IxreVo
{
    public class ScanCompletedEventArgs : EventArgs
    {
        public string Result { get; }

        public ScanCompletedEventArgs(string result)
        {
            Result = result;
        }
    }

    public interface IScanResultHandler
    {
        void HandleScanResult(string result);
        void OnAppearing();
    }
}
