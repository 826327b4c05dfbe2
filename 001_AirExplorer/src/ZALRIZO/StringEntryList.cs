/*
 * A serializable wrapper around a list of StringEntry records, created empty so entries can be
 * added without a null check.
 */
using System;
using System.Collections.Generic;

namespace ZALRIZO
{
	[Serializable]
	internal class StringEntryList
	{
		public List<StringEntry> Entries;
		public StringEntryList()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.Entries = new List<StringEntry>();
		}
	}
}
