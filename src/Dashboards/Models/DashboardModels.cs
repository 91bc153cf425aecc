/*
 * Holds the dashboard data classes: menu entries with their panels, the per-card layout and split
 * settings, and the error result of a chart query. DashBinding is the only class here that raises
 * change notification, and it does so only for IsExpanded.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IxreVo;

namespace Dashboards
{
    public class PanelInfo
    {
        public string DashID { get; set; }
        public string PanelTitle { get; set; }
        public string PanelID { get; set; }
    }

    public class DashBinding : INotifyPropertyChanged
    {
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DashboardTitle { get; set; }
        public string DashID { get; set; }
        public List<PanelInfo> List { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                // The event is raised on every set, even when the value does not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        /// <summary>
        /// Forty units per panel, so three panels ask for 120; a change to List raises no
        /// notification for this value.
        /// </summary>
        public double ListViewHeightReq => List.Count * 40;
    }

    public class CardLayoutData
    {
        public int numColumns { get; set; } = 2;
        public int contentSpacing { get; set; } = 5;
        public int fontSize { get; set; } = 16;
    }

    public class SplitRatios
    {
        public double GetSetValue { get; set; }
    }

    public class DashboardSettings2
    {
        public Dictionary<string, CardLayoutData> CardControlsDict { get; set; }
        public Dictionary<string, SplitRatios> SplitRatiosDict { get; set; }
        public List<PanelColumn> CardContents { get; set; }

        public DashboardSettings2()
        {
            // CardContents is not initialized here and stays null until something sets it.
            CardControlsDict = new Dictionary<string, CardLayoutData>();
            SplitRatiosDict = new Dictionary<string, SplitRatios>();
        }
    }

    // What the chart page's QueryDashboard(n) answers.
    public class JSResult
    {
        public string error { get; set; }
    }
}
