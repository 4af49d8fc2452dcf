using System;
using System.Diagnostics;

namespace EVDELIX.Common.Profile
{
	/// <summary>
	/// The nq specifier makes the debugger show the DebuggerDisplay string without surrounding
	/// quotes.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	internal class VolumeCountValue : BasicObjectBase
	{
		private int m_Count;

		private long m_Volume;

		private string DebuggerDisplay
		{
			get
			{
				return $"{this.GetType().Name}: Volume={Volume}, Count={Count}";
			}
		}

		public int Count
		{
			get
			{
				return m_Count;
			}
			set
			{
				m_Count = value;
			}
		}

		public long Volume
		{
			get
			{
				return m_Volume;
			}
			set
			{
				m_Volume = value;
			}
		}

		/// <summary>
		/// True only when both Count and Volume are zero or more.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if (Count >= 0)
				{
					return Volume >= 0;
				}
				return false;
			}
		}

		/// <summary>
		/// A negative volume is rejected with false and changes nothing; otherwise one more item is
		/// counted and its volume added.
		/// </summary>
		public bool Add(long volume)
		{
			if (volume < 0)
			{
				return false;
			}
			Count++;
			Volume += volume;
			return true;
		}

		public bool Subtract(long volume)
		{
			if (volume < 0)
			{
				return false;
			}
			// Both fields are clamped at zero: Count 0, Volume 5, Subtract(8) leaves 0 and 0 and
			// still returns true.
			Count = Math.Max(Count - 1, 0);
			Volume = Math.Max(Volume - volume, 0L);
			return true;
		}

		public bool Add(VolumeCountValue value)
		{
			if (value == null)
			{
				return false;
			}
			Count += value.Count;
			Volume += value.Volume;
			return true;
		}

		public bool Subtract(VolumeCountValue value)
		{
			if (value == null)
			{
				return false;
			}
			// Taken before subtracting, so the result says whether anything was present, even if
			// value holds zeros.
			bool result = Volume > 0 || Count > 0;
			Count = Math.Max(Count - value.Count, 0);
			Volume = Math.Max(Volume - value.Volume, 0L);
			return result;
		}

		public bool Clear()
		{
			// Reports whether anything was nonzero before the reset.
			bool result = Count > 0 || Volume > 0;
			Count = 0;
			Volume = 0L;
			return result;
		}
	}
}
