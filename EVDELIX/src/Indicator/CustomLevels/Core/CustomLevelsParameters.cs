/*
 * Parameters for the CustomLevels engine, bound to Product.CustomLevels, that report no
 * historical-data support and turn off the period-type and session checks.
 */
using EVDELIX.Common;
using EVDELIX.Core;
namespace EVDELIX.Indicator.CustomLevels.Core
{
	internal class CustomLevelsParameters : EngineParametersBase<CustomLevelsEngine>
	{
		public override bool SupportsHistoricalData
		{
			get
			{
				return false;
			}
		}
		public override bool CheckForSupportedPeriodTypes
		{
			get
			{
				return false;
			}
		}
		public override bool CheckForSessions
		{
			get
			{
				return false;
			}
		}
		private string emailAddress;
		public string EmailAddress
		{
			get
			{
				return emailAddress;
			}
			set
			{
				emailAddress = value;
			}
		}
		public CustomLevelsParameters()
			: base(Product.CustomLevels)
		{
		}
		protected override void onDefaultValues()
		{
			// Base defaults run first, so the assignments below override them; the email address
			// is read from the shared alert settings.
			base.onDefaultValues();
			ProcessHistoricalData = false;
			HistoricalDataSource = HistoricalDataSource.IndicatorBars;
			EmailAddress = (string)Settings.Instance.CustomLevels.Alert.EmailAddress;
		}
	}
}
