/*
 * Decodes device status packets into state fields and builds the periodic control commands.
 * OnCoreState finds the last marked record, updates live, gain, zoom, harmonic, dynamic range and
 * focus, and tells theManager when live changes. SetLive and SetZoom store a requested value and
 * start a 12-command countdown. MakeGeneralControlCommand counts that down on each call and then
 * falls back to the reported state. Gain requests build up as a signed count that is sent one step
 * per command. The enhance setters swap a repeated value for a different one first, and resend the
 * real value after the next enhance command.
 */
namespace ZalteTro.ZalteTro
{
	public class USScreenDriver : USEnhanceDriver
	{
		/// <summary>
		/// Commands left during which ctrlZoom is sent as requested instead of resetting to
		/// stateZoom.
		/// </summary>
		protected int   ctrlZoomTick;
		protected bool  stateHarmonic;
		protected int   stateDynamicRange;
		protected int   stateFocusPos;

		/// <summary>
		/// The prev fields hold the last value passed to the base setter. The dest and sendAgain
		/// fields queue a value that is resent after a different one was sent in its place.
		/// </summary>
		protected bool  prevHarmonic;
		protected bool  destHarmonic;
		protected bool  sendHarmonicAgain;
		protected int   prevDynamicRange;
		protected int   destDynamicRange;
		protected bool  sendDynamicRangeAgain;
		protected int   prevFocusPos;
		protected int   destFocusPos;
		protected bool  sendFocusPosAgain;

		public override void OnCoreConnection(bool isConn)
		{
			if (theManager != null) {
				theManager.OnProbeConnection (isConn);
			}
		}

		public override void OnCoreState(byte[] stat)
		{
			bool prevLive = stateLive;

			if (stat.Length >= 12) {
				int size = stat.Length;
				bool retOk = false;
				int pos = 0;
				// Scans backwards so the last 0xAB 0xBA marker with 12 bytes after it wins. For a
				// 20-byte packet the scan starts at index 8. With no marker, the state is left as
				// it was.
				for (int n = size - 12; n >= 0; n--) {
					if ((stat [n] == 0xAB) && (stat [n + 1] == 0xBA)) {
						retOk = true;
						pos = n;
						break;
					}
				}

				if (retOk) {
					if ((stat[2 + pos] & 0x80) != 0) {
						stateLive = true;
					} else {
						stateLive = false;
					}

					int nGain = (stat[4 + pos] & 0x7F);
					// Maps the 7-bit gain 0..126 onto 30..105, with truncation. For example, 63
					// gives 30 + 0.5 * 75 = 67.5, so 67.
					stateGain = (int)(0 + 30 + (nGain / 126.0) * 75);

					int nZoom = (stat[5 + pos] & 0x03);
					stateZoom = nZoom;

					if ((stat[6 + pos] & 0xFF) != 0) {
						stateHarmonic = true;
					} else {
						stateHarmonic = false;
					}

					int nDynamicRange = (stat[7 + pos] & 0xFF);
					stateDynamicRange = nDynamicRange;

					int nFocusPos = (stat[8 + pos] & 0xFF);
					stateFocusPos = nFocusPos;
				}
			}

			// Fires only on a change, so a packet without a marker never triggers it.
			if ((prevLive != stateLive) && (theManager != null)) {
				theManager.OnUSLive (stateLive);
			}
		}

		public override void ToggleLive()
		{
			SetLive (!stateLive);
		}

		public override void SetLive(bool live)
		{
			ctrlLive = live;
			ctrlLiveTick = 12;
		}

		public override bool IsLive()
		{
			return stateLive;
		}

		public override void IncGain()
		{
			ctrlGain++;
		}

		public override void DecGain()
		{
			ctrlGain--;
		}

		public override void SetGain(int gain)
		{

		}

		public override int GetGain()
		{
			return stateGain;
		}

		public override void IncZoom()
		{
			SetZoom (stateZoom + 1);
		}

		public override void DecZoom()
		{
			SetZoom (stateZoom - 1);
		}

		public override void SetZoom(int zoom)
		{
			if (zoom < 0) {
				zoom = 0;
			} else if (zoom > 3) {
				zoom = 3;
			}
			ctrlZoom = zoom;
			ctrlZoomTick = 12;
		}

		public override int GetZoom()
		{
			return stateZoom;
		}


		public override bool JitFreeze()
		{
			// Counts as frozen when the device reports not live, or while a request to stop live
			// is still inside its countdown.
			if ((!stateLive) || ((!ctrlLive) && ctrlLiveTick > 0)) {
				return true;
			}
			return false;
		}

		public override bool GetHarmonic()
		{
			return stateHarmonic;
		}

		public override int GetDynamicRange()
		{
			return stateDynamicRange;
		}

		public override int GetFocusPos()
		{
			return stateFocusPos;
		}

		public override byte[] MakeGeneralControlCommand(int tick)
		{
			// Layout: bytes 90 and 0xA5, then a flags byte, then a gain step. In the flags byte,
			// bit 7 is live, bit 5 is set once no live request is pending, and bits 0-1 are zoom.
			// The gain step is 90 when ctrlGain is positive, 85 when negative, and 0 otherwise.
			byte[] data = new byte[4];
			data [0] = 90;
			data [1] = 0xA5;
			data [2] = 0x00;
			data [3] = 0x00;

			if (ctrlLiveTick > 0) {
				ctrlLiveTick--;
			} else {
				ctrlLive = stateLive;
				data[ 2 ]				|= 0x20;
			}
			if (ctrlLive) {
				data[ 2 ]				|= 0x80;
			}

			if (ctrlZoomTick > 0) {
				ctrlZoomTick--;
			} else {
				ctrlZoom = stateZoom;
			}
			data[ 2 ]					|= (byte)(ctrlZoom & 3);

			byte cc = 0;
			if (ctrlGain != 0) {
				if (ctrlGain > 0) {
					cc = 90;
					ctrlGain--;
				} else {
					cc = 85;
					ctrlGain++;
				}
			}
			data [3]					|= (byte)(cc & 0x7F);

			return data;
		}

		public override void SetDynamicRange(int dr)
		{
			// A value equal to the last one sent is replaced by the last value plus 1. For
			// example, with prev 5 and dr 5, 6 is sent and 5 is queued. The resend then differs
			// from 6 and takes the first branch.
			if (dr != prevDynamicRange) {
				base.SetDynamicRange (dr);
				prevDynamicRange = dr;
			} else {
				sendDynamicRangeAgain = true;
				destDynamicRange = dr;
				prevDynamicRange++;
				base.SetDynamicRange (prevDynamicRange);
			}
		}

		public override void SetHarmonic(bool bHarmornic)
		{
			if (bHarmornic != prevHarmonic) {
				base.SetHarmonic (bHarmornic);
				prevHarmonic = bHarmornic;
			} else {
				sendHarmonicAgain = true;
				destHarmonic = bHarmornic;
				prevHarmonic = !prevHarmonic;
				base.SetHarmonic (prevHarmonic);
			}
		}

		public override void SetFocusPos(int focusPos)
		{
			if (focusPos != prevFocusPos) {
				base.SetFocusPos (focusPos);
				prevFocusPos = focusPos;
			} else {
				sendFocusPosAgain = true;
				destFocusPos = focusPos;
				// The substitute is focusPos - 1, or 1 when focusPos is 0.
				if (focusPos > 0) {
					prevFocusPos = focusPos - 1;
				} else {
					prevFocusPos = 1;
				}
				base.SetFocusPos (prevFocusPos);
			}
		}

		protected override byte[] MakeEnhanceCommand(int tick)
		{
			byte[] data = base.MakeEnhanceCommand (tick);
			// Queued values are resent only when the base built a command. Each flag is cleared
			// after its resend, which takes the first branch and so does not requeue.
			if (data != null) {
				if (sendHarmonicAgain) {
					SetHarmonic (destHarmonic);
					sendHarmonicAgain = false;
				}
				if (sendFocusPosAgain) {
					SetFocusPos (destFocusPos);
					sendFocusPosAgain = false;
				}
				if (sendDynamicRangeAgain) {
					SetDynamicRange (destDynamicRange);
					sendDynamicRangeAgain = false;
				}
			}
			return data;
		}

	}
}
