/*
 * Extends the partial DashboardPage class with a private nested enum, JSFunction, whose members
 * carry fixed integer codes.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Syncfusion.ListView.XForms;
using IxreVo;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;



namespace Dashboards
{
	public partial class DashboardPage : ContentPage
	{
		#region JSFunction Enum
		enum JSFunction
		{
			/// <summary>
			/// None sits at -1, outside the consecutive 0 to 2 codes of the other members.
			/// </summary>
			None = -1,
			IsDocumentReady = 0,
			RefreshPanel = 1,
			Kickoff = 2,
		}
		#endregion
	}
}
