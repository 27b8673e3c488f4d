/*
 * Holds a starting wedge index and a wedge count as an immutable value, compared field by field.
 */
using System;

namespace Infragistics.Win.UltraWinRadialMenu.Shared
{
	internal struct WedgeSpanInfo : IEquatable<WedgeSpanInfo>
	{
		#region Private Data

		private int startingWedgeIndex;

		private int span;

		#endregion // Private Data

		#region Constructor

		public WedgeSpanInfo( int startingWedgeIndex, int span )
		{
			this.startingWedgeIndex = startingWedgeIndex;
			this.span = span;
		}

		#endregion // Constructor
		
		#region Properties

		public int StartingWedgeIndex
		{
			get
			{
				return this.startingWedgeIndex;
			}
		}

		public int Span
		{
			get
			{
				return this.span;
			}
		}

		/// <summary>
		/// Inclusive end: start 3 with span 2 covers wedges 3 and 4, giving 4.
		/// </summary>
		public int EndingWedgeIndex
		{
			get
			{
				return this.startingWedgeIndex + this.Span - 1;
			}
		}

		#endregion // Properties

		#region IEquatable<WedgeSpanInfo> Members

		public override bool Equals( object obj )
		{
			return obj is WedgeSpanInfo && this.Equals( (WedgeSpanInfo)obj );
		}

		public bool Equals( WedgeSpanInfo other )
		{
			return this.startingWedgeIndex == other.startingWedgeIndex && this.span == other.span;
		}

		/// <summary>
		/// Span shifted 8 bits, ORed with the start: start 1, span 2 gives 513. Equal values share
		/// a hash, though unequal ones can collide.
		/// </summary>
		public override int GetHashCode()
		{
			return this.startingWedgeIndex.GetHashCode( ) | this.span.GetHashCode( ) << 8;
		}

		#endregion
	}
}
