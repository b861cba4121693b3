/*
 * Code-behind for this wizard page's view; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	/// <summary>
	/// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
	/// </summary>
	public partial class AddExchangeCalendarSourceTimelineView : ViewControl
	{
		public AddExchangeCalendarSourceTimelineView()
		{
			InitializeComponent();
		}
	}
}
