/*
 * Wraps a native device driver as a DeviceBase and holds raw pointers to its port, device and
 * serial settings. Single-parameter reads go through the batch GetCurrPars call, archive results
 * can be filtered by archive type, and unrecognised quality codes are mapped to one fixed code.
 * SortFromDate orders parameter values by time.
 */
using DeviceWork;
using SerialTepl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace nDeviceCPPExtract
{
	internal class SortFromDate : IComparer
	{
		int IComparer.Compare(object x, object y)
		{
			bool flag = null != x && null != y;
			int result;
			if (flag)
			{
				// Both objects must be exactly ParametrValue, not a derived type; any other
				// pairing, or a null argument, compares as equal instead of throwing.
				bool flag2 = x.GetType() == y.GetType() && x.GetType() == ((object)tmpValue).GetType();
				bool flag4 = flag2;
				if (flag4)
				{
					bool flag5 = ((DeviceWork.ParametrValue)x).Time < ((DeviceWork.ParametrValue)y).Time;
					if (flag5)
					{
						result = -1;
					}
					else
					{
						bool flag6 = ((DeviceWork.ParametrValue)x).Time > ((DeviceWork.ParametrValue)y).Time;
						if (flag6)
						{
							result = 1;
						}
						else
						{
							result = 0;
						}
					}
				}
				else
				{
					result = 0;
				}
			}
			else
			{
				result = 0;
			}
			return result;
		}

		private static DeviceWork.ParametrValue tmpValue = new DeviceWork.ParametrValue();
	}

	public partial class DeviceCPPExtract : DeviceBase, IDisposable
	{
		private void InvokeDispose()
		{
			((IDisposable)this).Dispose();
		}

		public override IConnectorSerial ComPort
		{
			get
			{
				return base.ComPort;
			}
		}

		public unsafe static string PCharToStr(sbyte* pch)
		{
			return new string(pch);
		}

		public static int ConvertQualitiesUspdToOps(int quality)
		{
			int result;
			switch (quality)
			{
				case 4:
				case 8:
				case 12:
				case 16:
				case 24:
				case 192:
					// Recognised codes pass through unchanged; any other input, e.g. 5, becomes
					// 2097152.
					result = quality;
					break;
				default:
					result = 2097152;
					break;
			}
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				// The false branch goes through the public Dispose, which comes back here with
				// true, so Destruct runs either way.
				this.Destruct();
			}
			else
			{
				this.InvokeDispose();
			}
		}

		public sealed override void Dispose()
		{
			this.Dispose(true);
			// The finalizer is suppressed because cleanup has already run; KeepAlive keeps the
			// object reachable until both calls finish.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		public override ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
		{
			ParamVal[] array = new ParamVal[1];
			array[0] = new ParamVal();
			array[0].NameP1 = NameP1;
			array[0].NameP2 = NameP2;
			array[0].NameP3 = NameP3;
			array[0].NameP4 = NameP4;
			array[0].NameP5 = NameP5;
			// GetCurrPars fills val on the single entry, so the array element carries the result
			// back.
			GetCurrPars(array);
			return array[0].val;
		}

		private ParamValArh[] GetGroupForTypeArhFromPVs(ParamValArh[] PVs, int ta)
		{
			bool flag = null == PVs;
			ParamValArh[] result;
			if (flag)
			{
				result = null;
			}
			else
			{
				List<ParamValArh> list = new List<ParamValArh>();
				int num2;
				for (int num = (num2 = 0); num < PVs.Length; num = num2)
				{
					ParamValArh paramValArh = PVs[num];
					bool flag2 = null != (object)paramValArh;
					if (flag2)
					{
						// Matches on the decimal text of ta, so ta = 3 matches NameP3 "3" but not
						// "03".
						bool flag3 = ta.ToString().Equals(paramValArh.NameP3);
						if (flag3)
						{
							list.Add(PVs[num]);
						}
					}
					num2 = num + 1;
				}
				// Callers get null, never an empty array, both for null input and when nothing
				// matches.
				bool flag4 = list.Count > 0;
				if (flag4)
				{
					ParamValArh[] array = list.ToArray();
					GC.KeepAlive(this);
					result = array;
				}
				else
				{
					GC.KeepAlive(this);
					result = null;
				}
			}
			return result;
		}

		protected unsafe PORT* port;

		protected unsafe DEVICE* device;

		protected unsafe rs232_params_t* Params;

		public int MaxReadRecordArh;
	}
}
