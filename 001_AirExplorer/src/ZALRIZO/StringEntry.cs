/*
 * A serializable record holding Key, Value and Tag strings, all left null by the constructor.
 */
using System;

namespace ZALRIZO
{
	[Serializable]
	internal class StringEntry
	{
		public String Key;
		public String Value;
		public String Tag;
		public StringEntry()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
		}
	}
}
