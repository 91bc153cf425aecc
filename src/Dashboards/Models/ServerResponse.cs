using System;
using System.Collections.Generic;

namespace Dashboards
{
    // The answer of a dashboard service call: CustomData holds "PanelData" (JSON) or "HasAccess" (bool), GridData the chart page.
    public class ServerResponse<T>
    {
        public bool IsSuccess { get; set; }
        public Dictionary<string, object> CustomData { get; set; } = new Dictionary<string, object>();
        public T GridData { get; set; }
        public Exception Exception { get; set; }
    }
}
