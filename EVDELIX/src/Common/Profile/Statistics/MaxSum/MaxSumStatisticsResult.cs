/*
 * Holds the max and sum statistics for a volume profile as two MaxSumStatisticsData containers,
 * Max and Sum, both created from one VolumeProfileDataType flags value. That flags value decides
 * which sides (Total, Bid, Ask) the getters report. Each getter maps a
 * VolumeProfileStatisticsDataType to one field of one container. A getter returns 0 when its
 * container is null or the requested side is not in the flags. Free releases both containers and
 * sets them to null, while Clear only resets their contents. After Free, the Has checks are false
 * and every getter returns 0 instead of throwing.
 */
using System.Runtime.CompilerServices;
using EVDELIX.Util.Extensions;
namespace EVDELIX.Common.Profile.Statistics.MaxSum
{
	class MaxSumStatisticsResult : BasicObjectBase, IProfileStatisticsResult
	{
		/// <summary>
		/// Both containers get the same flags as this object, so the HasTotal, HasBid and HasAsk
		/// checks below match how the containers were built.
		/// </summary>
		public MaxSumStatisticsResult(VolumeProfileDataType dataType)
		{
			this.dataType = dataType;
			Max = new MaxSumStatisticsData(dataType);
			Sum = new MaxSumStatisticsData(dataType);
		}

		/// <summary>
		/// Returns null for null input. Otherwise it builds fresh containers with the same flags
		/// and adds the other result's Max and Sum into them, so the new object does not share
		/// other's container instances.
		/// </summary>
		internal static MaxSumStatisticsResult CreateFrom(MaxSumStatisticsResult other)
		{
			if (other == null) return null;
			var result = new MaxSumStatisticsResult(other.dataType);
			result.Max.Add(other.Max);
			result.Sum.Add(other.Sum);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void Free()
		{
			// Setting the properties to null after handing the containers to Disposer is what
			// makes HasMax and HasSum false, so later getters return 0. base.Free runs last.
			Disposer.FreeObject<MaxSumStatisticsData>((MaxSumStatisticsData)Max, null);
			Disposer.FreeObject<MaxSumStatisticsData>((MaxSumStatisticsData)Sum, null);
			Max = null;
			Sum = null;
			base.Free();
		}

		public MaxSumStatisticsData Max
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return max; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { max = value; }
		}

		public MaxSumStatisticsData Sum
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return sum; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { sum = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			// The null checks let Clear be called after Free without throwing.
			if(Max != null)
			{
				Max.Clear();
			}
			if (Sum != null)
			{
				Sum.Clear();
			}
		}

		/// <summary>
		/// Count and Volume kinds of one side both return that side's Count. For example, BidVolume
		/// returns Max.Bid.Count. Returns 0 if Max is null or the side's flag is not set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetMaxCountValue(VolumeProfileStatisticsDataType dataType)
		{
			if(HasMax) switch (dataType)
				{
					case VolumeProfileStatisticsDataType.TotalCount:
					case VolumeProfileStatisticsDataType.TotalVolume:
						if(HasTotal) return Max.Total.Count;
						break;
					case VolumeProfileStatisticsDataType.BidCount:
					case VolumeProfileStatisticsDataType.BidVolume:
						if(HasBid) return Max.Bid.Count;
						break;
					case VolumeProfileStatisticsDataType.AskCount:
					case VolumeProfileStatisticsDataType.AskVolume:
						if(HasAsk) return Max.Ask.Count;
						break;
				}
			return 0;
		}

		/// <summary>
		/// Both kinds of a side return that side's Volume. For example, TotalCount returns
		/// Max.Total.Volume.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public long GetMaxVolumeValue(VolumeProfileStatisticsDataType dataType)
		{
			if(HasMax) switch (dataType)
				{
					case VolumeProfileStatisticsDataType.TotalCount:
					case VolumeProfileStatisticsDataType.TotalVolume:
						if(HasTotal) return Max.Total.Volume;
						break;
					case VolumeProfileStatisticsDataType.BidCount:
					case VolumeProfileStatisticsDataType.BidVolume:
						if(HasBid) return Max.Bid.Volume;
						break;
					case VolumeProfileStatisticsDataType.AskCount:
					case VolumeProfileStatisticsDataType.AskVolume:
						if(HasAsk) return Max.Ask.Volume;
						break;
				}
			return 0;
		}

		/// <summary>
		/// Same mapping as GetMaxCountValue, but reads Sum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetSumCountValue(VolumeProfileStatisticsDataType dataType)
		{
			if(HasSum) switch (dataType)
				{
					case VolumeProfileStatisticsDataType.TotalCount:
					case VolumeProfileStatisticsDataType.TotalVolume:
						if(HasTotal) return Sum.Total.Count;
						break;
					case VolumeProfileStatisticsDataType.BidCount:
					case VolumeProfileStatisticsDataType.BidVolume:
						if(HasBid) return Sum.Bid.Count;
						break;
					case VolumeProfileStatisticsDataType.AskCount:
					case VolumeProfileStatisticsDataType.AskVolume:
						if(HasAsk) return Sum.Ask.Count;
						break;
				}
			return 0;
		}

		/// <summary>
		/// Same mapping as GetMaxVolumeValue, but reads Sum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public long GetSumVolumeValue(VolumeProfileStatisticsDataType dataType)
		{
			if(HasSum) switch (dataType)
				{
					case VolumeProfileStatisticsDataType.TotalCount:
					case VolumeProfileStatisticsDataType.TotalVolume:
						if(HasTotal) return Sum.Total.Volume;
						break;
					case VolumeProfileStatisticsDataType.BidCount:
					case VolumeProfileStatisticsDataType.BidVolume:
						if(HasBid) return Sum.Bid.Volume;
						break;
					case VolumeProfileStatisticsDataType.AskCount:
					case VolumeProfileStatisticsDataType.AskVolume:
						if(HasAsk) return Sum.Ask.Volume;
						break;
				}
			return 0;
		}

		/// <summary>
		/// Here the kind selects the field. TotalCount returns Max.Total.Count widened to long, and
		/// TotalVolume returns Max.Total.Volume. With flags holding only Bid, AskVolume falls
		/// through to 0L.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public long GetMaxValue(VolumeProfileStatisticsDataType dataType)
		{
			if (HasMax) switch (dataType)
				{
					case VolumeProfileStatisticsDataType.TotalCount:
						if(HasTotal) return Max.Total.Count;
						break;
					case VolumeProfileStatisticsDataType.TotalVolume:
						if(HasTotal) return Max.Total.Volume;
						break;
					case VolumeProfileStatisticsDataType.BidCount:
						if (HasBid) return Max.Bid.Count;
						break;
					case VolumeProfileStatisticsDataType.BidVolume:
						if (HasBid) return Max.Bid.Volume;
						break;
					case VolumeProfileStatisticsDataType.AskCount:
						if (HasAsk) return Max.Ask.Count;
						break;
					case VolumeProfileStatisticsDataType.AskVolume:
						if (HasAsk) return Max.Ask.Volume;
						break;
				}
			return 0L;
		}

		/// <summary>
		/// Same per-kind mapping as GetMaxValue, but reads Sum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public long GetSumValue(VolumeProfileStatisticsDataType dataType)
		{
			if(HasSum) switch (dataType)
				{
					case VolumeProfileStatisticsDataType.TotalCount:
						if(HasTotal) return Sum.Total.Count;
						break;
					case VolumeProfileStatisticsDataType.TotalVolume:
						if(HasTotal) return Sum.Total.Volume;
						break;
					case VolumeProfileStatisticsDataType.BidCount:
						if(HasBid) return Sum.Bid.Count;
						break;
					case VolumeProfileStatisticsDataType.BidVolume:
						if(HasBid) return Sum.Bid.Volume;
						break;
					case VolumeProfileStatisticsDataType.AskCount:
						if (HasAsk) return Sum.Ask.Count;
						break;
					case VolumeProfileStatisticsDataType.AskVolume:
						if (HasAsk) return Sum.Ask.Volume;
						break;
				}
			return 0L;
		}

		public bool HasMax
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return Max != null; }
		}

		public bool HasSum
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return Sum != null; }
		}

		/// <summary>
		/// With combined flags such as Total|Bid, HasTotal and HasBid are true and HasAsk is false.
		/// </summary>
		public bool HasTotal
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return dataType.HasFlag(VolumeProfileDataType.Total); }
		}
		public bool HasBid
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return dataType.HasFlag(VolumeProfileDataType.Bid); }
		}
		public bool HasAsk
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return dataType.HasFlag(VolumeProfileDataType.Ask); }
		}

		/// <summary>
		/// Set only in the constructor, it fixes which sides the getters can return.
		/// </summary>
		private VolumeProfileDataType dataType;
		private MaxSumStatisticsData max;
		private MaxSumStatisticsData sum;
	}
}
