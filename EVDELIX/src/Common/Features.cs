/*
 * Keeps one shared registry of named feature switches, each turned on or off by whether a file
 * exists in a single directory, with optional detail flags read from that file's lines. The
 * private constructor creates every Feature with its file path and the details it may honour, and
 * collects them in a list. Start creates a repeating timer; on each tick every feature rereads its
 * file, and then the Log feature's Realtime detail is copied into Logger.Instance.Realtime. Until
 * the first tick, every feature reports disabled, because each one starts with IsEnabled false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Timers;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVDELIX.Common
{
	#region EVDELIX.Common
	internal class Features
	{
		/// <summary>
		/// Base directory for the feature files, built from Constants.Path_Root and a decoded byte
		/// table; it is held as object and cast back to string in AddFeature.
		/// </summary>
		private static object FeaturesDir = string.Concat( Constants.Path_Root, Encoding.ASCII.GetString( new byte[] { 245, 212, 200, 220, 200, 222, 202, 210, 245, 222, 223, 200, 210, 234, 245, 234, 220, 222, 216, 204, 204 } ) );

		private System.Timers.Timer timer;

		[Range(1, 3600)]
		public int CheckInterval
		{
			get { return checkInterval; }
			// While a timer exists, a new value takes effect at once; before Start, the value is
			// only read when the timer is created, in seconds, so 60 gives 60000 ms.
			set
			{
				checkInterval = value;
				if( timer != null )
					timer.Interval = checkInterval * 1000; // interval is milliseconds
			}
		}
		private int checkInterval;

		private bool isStarted = false;
		private List<Feature> allFeatures = new List<Feature>();

		#region features

		private static Features instance = null;
		/// <summary>
		/// Created lazily on first access; creating it registers the features but does not start
		/// the timer.
		/// </summary>
		public static Features Instance
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get
			{
				if( instance == null )
				{
					instance = new Features();
				}

				return instance;
			}
		}

		public Feature Log { get { return featureLog; } }
		public Feature DebugLog { get { return featureDebugLog; } }
		public Feature DebugPrint { get { return featureDebugPrint; } }
		public Feature License { get { return featureLicense; } }
		public Feature Chart { get { return featureChart; } }
		public Feature Memory { get { return featureMemory; } }
		public Feature SyroVex { get { return featureSyroVex; } }
		public Feature CustomLevels { get { return featureCustomLevels; } }
		public Feature DivDelta { get { return featureDivDelta; } }
		public Feature LargeBar { get { return featureLargeBar; } }
		public Feature MarketProfilePlus { get { return featureMarketProfilePlus; } }
		public Feature OrderFlowChart { get { return featureOrderFlowChart; } }
		public Feature OrderFlowMarkers { get { return featureOrderFlowMarkers; } }
		public Feature PriceAction { get { return featurePriceAction; } }
		public Feature TapeReader { get { return featureTapeReader; } }
		public Feature TraderCop { get { return featureTraderCop; } }
		public Feature TrendWizard { get { return featureTrendWizard; } }
		public Feature VolumeProfiles { get { return featureVolumeProfiles; } }
		public Feature VwapMarketProfile { get { return featureVwapMarketProfile; } }

		private Feature featureLog;
		private Feature featureDebugLog;
		private Feature featureDebugPrint;
		private Feature featureLicense;
		private Feature featureChart;
		private Feature featureMemory;
		private Feature featureSyroVex;
		private Feature featureCustomLevels;
		private Feature featureDivDelta;
		private Feature featureLargeBar;
		private Feature featureOrderFlowChart;
		private Feature featureOrderFlowMarkers;
		private Feature featureMarketProfilePlus;
		private Feature featurePriceAction;
		private Feature featureTapeReader;
		private Feature featureTraderCop;
		private Feature featureTrendWizard;
		private Feature featureVolumeProfiles;
		private Feature featureVwapMarketProfile;
		#endregion

		private Features()
		{
			checkInterval = 60;
			// Log, DebugLog and DebugPrint may honour every FeatureDetail value; features given no
			// details are plain on/off switches, because their checkDetails ends up false.
			var allDetails = (FeatureDetail[])Enum.GetValues( typeof( FeatureDetail ) );
			featureLog = AddFeature( "Log", allDetails );
			featureDebugLog = AddFeature( "DebugLog", allDetails );
			featureDebugPrint = AddFeature( "DebugPrint", allDetails );
			featureLicense = AddFeature( "License", FeatureDetail.StageServer );
			featureChart = AddFeature( "Chart", FeatureDetail.BarIndex, FeatureDetail.Info, FeatureDetail.Indicator );
			featureMemory = AddFeature( "Memory", FeatureDetail.GarbageCollector );
			featureSyroVex = AddFeature( "SyroVex" );
			featureCustomLevels = AddFeature( "CustomLevels" );
			featureDivDelta = AddFeature( "DivDelta" );
			featureLargeBar = AddFeature( "LargeBar" );
			featureOrderFlowChart = AddFeature( "OrderFlowChart" );
			featureOrderFlowMarkers = AddFeature( "OrderFlowMarkers" );
			featureMarketProfilePlus = AddFeature( "MarketProfilePlus" );
			featurePriceAction = AddFeature( "PriceAction" );
			featureTapeReader = AddFeature( "TapeReader" );
			featureTraderCop = AddFeature( "TraderCop" );
			featureTrendWizard = AddFeature( "TrendWizard" );
			featureVolumeProfiles = AddFeature( "VolumeProfiles" );
			featureVwapMarketProfile = AddFeature( "VwapMarketProfile" );
		}

		/// <summary>
		/// The file name is the feature name with no extension, so Chart is looked up as
		/// Path.Combine(FeaturesDir, "Chart").
		/// </summary>
		private Feature AddFeature( string name, params FeatureDetail[] allowedDetails )
		{
			var feature = new Feature( Path.Combine( (string)FeaturesDir, name ), allowedDetails );
			allFeatures.Add( feature );
			return feature;
		}

		#region setup start/stop
		/// <summary>
		/// Calls are ignored while already started; because the timer auto-resets, the first file
		/// check happens only after one full interval, on a timer thread rather than the caller's.
		/// </summary>
		internal void Start()
		{
			if( isStarted )
				return;

			if (timer == null)
			{
				timer = new System.Timers.Timer( checkInterval * 1000 ); // interval is milliseconds
				timer.AutoReset = true;

				timer.Elapsed += new ElapsedEventHandler( OnFeaturesTimerHandler );
				timer.Start();
			}

			isStarted = true;
		}
		/// <summary>
		/// The timer is disposed and cleared, so a later Start builds a fresh one from the current
		/// checkInterval.
		/// </summary>
		internal void Stop()
		{
			if (isStarted == false)
				return;

			if (timer != null)
			{
				timer.Stop();
				timer.Dispose();
				timer = null;
			}

			isStarted = false;
		}
		#endregion

		#region logic

		private void OnFeaturesTimerHandler( Object sender, ElapsedEventArgs e )
		{
			this.UpdateStatus();
		}

		/// <summary>
		/// Features are refreshed before Logger.Realtime is set, so the logger reads the Log state
		/// just loaded.
		/// </summary>
		private void UpdateStatus()
		{
			#region update status
			foreach( Feature feature in allFeatures )
			{
				feature.CheckFeature();
			}
			#endregion

			#region update details
			Logger.Instance.Realtime = this.featureLog.HasDetail( FeatureDetail.Realtime );
			#endregion
		}
		#endregion

		internal enum FeatureDetail
		{
			None,
			Mail,
			Realtime,
			Bar,
			Session,
			Connection,
			PropertyChange,
			CustomLevel,
			EnterExit,
			VolumeProfile,
			HotKey,
			License,
			SystemInfo,
			Render,
			BarIndex,
			Info,
			Indicator,
			StageServer,
			SourceToRelease,
			GarbageCollector
		}

		internal class Feature
		{
			public bool IsEnabled
			{
				get { return isEnabled; }
				set { isEnabled = value; }
			}
			public FeatureDetail[] LoadedDetails { get { return loadedDetails.ToArray(); } }

			private bool checkDetails;
			private string filePath = "";
			private HashSet<FeatureDetail> allowedDetails;
			private HashSet<FeatureDetail> loadedDetails = new HashSet<FeatureDetail>();
			private bool isEnabled;

			/// <summary>
			/// checkDetails is true only when the allowed set is non-empty and the caller asks for
			/// checking; otherwise HasDetail reports every detail once the feature is enabled.
			/// </summary>
			public Feature( string filePath, ICollection<FeatureDetail> allowedDetails = null, bool checkDetails = true )
			{
				this.filePath = filePath;
				this.checkDetails = ( allowedDetails != null && allowedDetails.Count > 0 ) && checkDetails;
				this.allowedDetails = new HashSet<FeatureDetail>( allowedDetails ?? new FeatureDetail[] { } );
				this.IsEnabled = false;
			}

			/// <summary>
			/// Checks run in order: disabled gives false, None gives true, no detail checking gives
			/// true, a detail that is not allowed gives false, and otherwise the result is whether
			/// the file listed it. Example: if the Chart file contains "info", HasDetail(Info) is
			/// true, but HasDetail(Bar) is false because Bar is not allowed for Chart.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool HasDetail( FeatureDetail detail )
			{
				if( IsEnabled == false )
					return false;

				if( detail == FeatureDetail.None )
					return true;

				if( checkDetails == false )
					return true;

				if( allowedDetails.Contains( detail ) == false )
					return false;

				return loadedDetails.Contains( detail );
			}

			internal void CheckFeature()
			{
				FeatureDetail[] allDetails;
				// Resetting first means a deleted file disables the feature on the next tick and
				// no details from an earlier read survive.
				IsEnabled = false;
				loadedDetails.Clear();

				if( File.Exists( filePath ) )
				{
					IsEnabled = true;
					if( checkDetails )
					{
						allDetails = allowedDetails.ToArray();
						// Lines are trimmed and lowercased, and enum names are lowercased to
						// match, so a line " REALTIME " enables Realtime; Distinct runs before
						// trimming, so it removes only exact duplicate lines.
						List<string> lines = File.ReadLines( filePath ).Distinct().Select( x => x.Trim().ToLower() ).ToList();
						// Only allowed details are searched for, so lines naming other details or
						// unknown words are ignored.
						for( int i = 0; i < allDetails.Length; i++ )
						{
							if( lines.Contains( allDetails[i].ToString().Trim().ToLower() ) == false )
								continue;

							loadedDetails.Add( allDetails[i] );
						}
					}
				}
			}
		}
		#endregion
	}
}
