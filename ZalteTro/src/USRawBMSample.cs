/*
 * Holds one raw sample: the byte data, the line number and the capture time, set by the
 * constructor and returned by the getters; the array is stored as passed, not copied.
 */
using System;

namespace ZalteTro.ZalteTro
{
	public class USRawBMSample
	{
		public DateTime timeCap;
		public int sampleline;
		public byte[] sampleData;

		public USRawBMSample( byte[] sample, int line, DateTime time )
		{
			timeCap = time;
			sampleline = line;
			sampleData = sample;
		}

		public DateTime GetCapTime()
		{
			return timeCap;
		}

		public byte[] GetSampleData()
		{
			return sampleData;
		}

		public int GetSampleLine()
		{
			return sampleline;
		}
	}
}
