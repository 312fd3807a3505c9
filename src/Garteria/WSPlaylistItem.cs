namespace Garteria
{
	using System;
	using Microsoft.SilverlightMediaFramework.Core.Media;

	public class WSPlaylistItem : PlaylistItem
	{
		/// <summary>
		/// The row of the list that the item was made from, so the player's position can be
		/// saved back to it.
		/// </summary>
		public int? index { get; set; }

		public string la_url { get; set; }

		public TimeSpan? StartPosition { get; set; }
	}
}
