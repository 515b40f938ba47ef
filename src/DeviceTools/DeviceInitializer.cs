/*
 * Builds a device driver object from a numeric model code, and reports memory use of the native
 * OSAL layer. DeviceInitializer.Init first sets the RS232 control lines for the model. It then
 * picks a driver class in a switch, where any unlisted code goes to the native DeviceCPPExtract
 * driver, and wraps the result in LoraWanWrapper when the connector is a SerialChirpStack. The
 * wrapper splits each parameter name into a name and a device EUI, stores the EUI on the shared
 * connector, then forwards the read to the inner driver. NativeMemoryInfo reads OSAL.Instance for
 * memory figures and dumps, and can hook allocation events through MemorySpy. Its static
 * constructor calls DeviceInitializer.Load, so the native setup runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using DeviceWork;
using SerialTepl;
using nDeviceCPPExtract;

namespace DeviceTools
{
    /// <summary>
    /// The static constructor runs once, before Init or Load first executes.
    /// </summary>
    public static class DeviceInitializer
    {
        /// <summary>
        /// Models whose DTR line Init drives low; it holds the same two codes as dtr_off.
        /// </summary>
        static int[] rts_off = new int[] { 177, 116 };
        /// <summary>
        /// Models whose RTS line Init drives high. Since both lists are equal, model 177 gets RTS
        /// on and DTR off, while model 5 gets RTS off and DTR on.
        /// </summary>
        static int[] dtr_off = new int[] {177,116};

        /// <summary>
        /// Registration comes first so the resolver already holds the native assembly name when
        /// Init_OSAL constructs an nDeviceCPPExtract type.
        /// </summary>
        static DeviceInitializer()
        {
            NativeAssemlyResolver.AddAssembly("DeviceCPPExtract");

            Init_OSAL();
        }

        /// <summary>
        /// CA1806 is suppressed because the new object is discarded; only the constructor call is
        /// wanted, and the instance is not stored here.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1806")]
        private static void Init_OSAL()
        {
            new nDeviceCPPExtract.OSAL();
        }

        /// <summary>
        /// load static ctor
        /// </summary>
        public static void Load() { }

        /// <summary>
        /// Returns null only for model 18; every other code yields a driver, possibly wrapped.
        /// Iserial may be null, in which case the line settings are skipped and null goes to the
        /// native driver constructors.
        /// </summary>
        public static DeviceBase Init(int Model, SerialTepl.IConnectorSerial Iserial = null)
        {
            if (Iserial != null)
            {
                object o = Iserial.GetConfig();
                // The type must match exactly, so a config of a class derived from RS232Info
                // leaves RTS and DTR untouched, as does a null config.
                if (o != null && o.GetType() == typeof(RS232Info))
                {
                    bool isOnOff = false;
                    // RTS is set true only when Model appears in dtr_off.
                    foreach (int par in dtr_off)
                    {
                        if (par == Model)
                        {
                            isOnOff = true;
                            break;
                        }
                    }

                    Iserial.RTS = isOnOff;


                    // DTR defaults to true and is cleared only when Model appears in rts_off; both
                    // lines are set before the driver is created.
                    isOnOff = true;
                    foreach (int par in rts_off)
                    {
                        if (par == Model)
                        {
                            isOnOff = false;
                            break;
                        }
                    }

                    Iserial.DTR = isOnOff;
                }



            }
            DeviceBase dvinit = null;
            switch (Model)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    dvinit = new PulsarWork.Pulsar(); break;

                case 12:
                case 14:
                case 98:
                case 99:
                case 100:
                case 101:
                case 102:
                case 103:
                case 114:
                case 120:
                case 132:
                case 145:
                case 148:
                case 153:
                case 154:
                case 166:
                case 171:
                case 172:
                case 179:
                case 180:
                case 192:
                case 197:
                case 198:
                case 205:
                case 226:
                case 227:
                case 252:
                case 260:
                case 264:
                case 266:
                case 271:
                case 272:
                case 275:
                case 279:
                case 280:
                case 289:
                case 290:
                case 295:
                case 297:
                case 299:
                case 308:
                case 311:
                case 313:
                case 317:
                    dvinit = new PulsarWork.PulsarM(); break;

                case 112:
                    dvinit = new PulsarWork.Pulsar256_M(); break;

                case 9://Сет-561
                    dvinit = new Set561Work.Set561(); break;

                case 17://SE3
                    dvinit = new SE3.SE3(); break;

                // Exits at once, so neither a driver nor a LoraWanWrapper is built; callers must
                // handle a null result.
                case 18:
                    return null;

                case 35:
                case 173: //Gamma
                    dvinit = new Gamma.Gamma(); break;

                case 121:
                    dvinit = new DalteLix.ValmeNex(); break;

                case 131://Multical601
                    dvinit = new Multical.Multical601(); break;

                // Model codes can be negative, and -309 is matched exactly here.
                case -309:
                    dvinit = new PulsarWork.NarrowbandReceiver(); break;




                case 150:   //Multical66
                    dvinit = new Multical66.Multical66(); break;

                case 156:   //DemoDevice
                    dvinit = new DemoDevice(); break;



                // Code 185 is built with 163, so both get the same native driver setup. The same
                // folding maps 188 and 189 to 184, and 230 to 136.
                case 163:
                case 185:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(163, Iserial); break;

                case 184:
                case 188:
                case 189:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(184, Iserial); break;

                case 136:
                case 230:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(136, Iserial); break;



                case 187: //Pulsar-2_nS
                    dvinit = new PulsarWork.Pulsar_2_8_NS(); break;

                case 228:
                    dvinit = new ModemPulsar4K(); break;

                case 196:
                    dvinit = new PulsarWork.PulsarRadioUSB(); break;

                case 298:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(298, Iserial); break;

                case 300:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(300, Iserial); break;
                case 304:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(304, Iserial); break;
                case 305:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(305, Iserial); break;
                case 312: //Передатчик
                    // Unlike the other managed drivers here, the transmitter receives the model
                    // code.
                    dvinit = new PulsarWork.NarrowbandTransmitter(Model); break;              
                case 457:                         
                    dvinit = new DeviceWork.Drivers.BacNet.BacNetDevice(); break;



                // Any unlisted code, unknown ones included, goes to the native driver unchanged
                // along with the connector.
                default:
                    dvinit = new nDeviceCPPExtract.DeviceCPPExtract(Model, Iserial);
                    break;


            }

            // Wrapping happens after the switch, so any driver type can be wrapped. The wrapper's
            // ComPort setter forwards the connector to the inner driver, and ChirpCom reads it
            // back from there.
            if (Iserial is SerialChirpStack)
                return new LoraWanWrapper(dvinit) { ComPort = Iserial };


            return dvinit;
        }
    }

    /// <summary>
    /// Wrapper for lorawan devices.
    /// Appends ChirpStack SerialCom with requered hardware id (where following id will be useed after device, id, chackedId generation)
    /// </summary>
    public class LoraWanWrapper : DeviceWork.DeviceBase
    {
        /// <summary>
        /// The wrapped driver; every overridden member delegates to it.
        /// </summary>
        private DeviceBase _Device;
        public LoraWanWrapper(DeviceBase dev)
        {
            _Device = dev;
        }

        /// <summary>
        /// Shared by all wrappers. Names take the form name, separator, EUI, split at the first
        /// separator, so "T.ab.cd" gives name "T" and EUI "ab.cd".
        /// </summary>
        public static string EUI_separator = "."; //any speparator probrably not same as hardware id symbol

        /// <summary>
        /// Casts the forwarded port, and throws InvalidCastException if the inner driver's port is
        /// not a SerialChirpStack.
        /// </summary>
        SerialTepl.SerialChirpStack ChirpCom
        {
            get
            {
                return (SerialTepl.SerialChirpStack)this.ComPort;
            }
        }

        #region Overloading

        /// <summary>
        /// A name without the separator returns an invalid value stamped with the current time and
        /// never reaches the driver. A null NameP1 throws.
        /// </summary>
        public override DeviceWork.ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            var iSep = NameP1.IndexOf(EUI_separator);
            if (iSep < 0)
                return new ParametrValue { Time = DateTime.Now, Qualit = QUALITY.INVALID_VALUE };

            // Must come before the delegated call, because the connector holds one EUI at a time
            // for every read made through it.
            ChirpCom.Current_EUI = NameP1.Substring(iSep + 1);
            NameP1 = NameP1.Substring(0, iSep);

            return _Device.GetCurrPar(NameP1, NameP2, NameP3, NameP4, NameP5);
        }
        /// <summary>
        /// Each entry's NameP1 is trimmed in place, so the caller's array loses its EUIs, and
        /// passing it again sends every entry down the null-key path.
        /// </summary>
        public override void GetCurrPars(DeviceWork.ParamVal[] PVs)
        {
            // Entries are grouped by their own EUI and each name is cut at its own separator
            // position. Every group is sent to its device in a separate call.
            foreach (var group in PVs.GroupBy(p => { var i = p.NameP1.IndexOf(EUI_separator); return i < 0 ? null : p.NameP1.Substring(i + 1); }))
            {
                if (group.Key == null)
                {
                    // A single ParametrValue instance is shared by every entry without an EUI.
                    ParametrValue prNull = new ParametrValue { Time = DateTime.Now, Qualit = QUALITY.INVALID_VALUE };
                    foreach (ParamVal pr in group) pr.val = prNull;
                    continue;
                }

                ChirpCom.Current_EUI = group.Key;
                // ToArray copies only references, since ParamVal is a class, so the trimming below
                // changes the caller's objects.
                var groupPVs = group.ToArray();
                foreach (ParamVal pr in groupPVs)
                    pr.NameP1 = pr.NameP1.Substring(0, pr.NameP1.IndexOf(EUI_separator));

                _Device.GetCurrPars(groupPVs);
            }
        }
        /// <summary>
        /// This and the remaining overrides forward straight to the inner driver and leave
        /// Current_EUI as it was last set.
        /// </summary>
        public override int FindE(string sbIn, string sbOut)
        {
            return _Device.FindE(sbIn, sbOut);
        }
        /// <summary>
        /// The wrapper keeps no port of its own; both accessors use the inner driver's port.
        /// </summary>
        public override SerialTepl.IConnectorSerial ComPort
        {
            get { return _Device.ComPort; }
            set { _Device.ComPort = value; }
        }
        public override string GetInfo(DeviceWork.DeviceBase.DeviceInfo di)
        {
            return _Device.GetInfo(di);
        }
        public override int Model
        {
            get
            {
                return _Device.Model;
            }
            set
            {
                _Device.Model = value;
            }
        }
        public override DeviceWork.ParametrsValuesRecieved ParsePacket(ref byte[] bs)
        {
            return _Device.ParsePacket(ref bs);
        }
        public override string ToString()
        {
            return _Device.ToString();
        }
        #endregion
    }


    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Содержит информацию об использовании памяти
    /// </summary>
    public sealed partial class NativeMemoryInfo
    {
        #region Keeping track of allocations
        /// <summary>
        /// Track allocated memory to know what objects keep memory at particulat time frame
        /// </summary>
        private sealed partial class MemorySpy : IDisposable
        {
            /// <summary>
            /// Represents data regarding on particular memory allocation
            /// </summary>
            public sealed partial class AllocationRecord : IDisposable
            {
                public readonly int Id;
                private int position;
                private bool disposed;

                public AllocationRecord(int id)
                {
                    Id = id;
                    UpdatePosition(id);
                }
                public void Dispose()
                {
                    UpdatePosition(true);
                }
            }

            /// <summary>
            /// Keyed by int; emptied when the spy is disposed.
            /// </summary>
            private readonly Dictionary<int, AllocationRecord> allocated;
            /// <summary>
            /// True while the hooks are attached; Dispose checks it, so a second call does nothing.
            /// </summary>
            private bool shareallocs;
            private int cpps;
            /// <summary>
            /// Starts listening to allocation events
            /// </summary>
            public MemorySpy()
            {
                var os = OSAL.Instance;
                // Delegate.Combine appends the handlers, so other subscribers to the OSAL hooks
                // stay attached.
                os.AllocMemoryEvent = (OSAL.MemoryHookProc)Delegate.Combine(os.AllocMemoryEvent, new OSAL.MemoryHookProc(MemoryAllocated));
                os.FreeMemoryEvent = (OSAL.MemoryHookProc)Delegate.Combine(os.FreeMemoryEvent, new OSAL.MemoryHookProc(MemoryFree));

                allocated = new Dictionary<int, AllocationRecord>();
                shareallocs = true;
            }
            /// <summary>
            /// Stops listensing, free memory
            /// </summary>
            public void Dispose()
            {
                if (!shareallocs)
                    return;
                shareallocs = false;

                var os = OSAL.Instance;
                // Removing freshly built delegates works because delegates compare equal when
                // target and method match, so the handlers added in the constructor are the ones
                // taken off.
                os.AllocMemoryEvent = (OSAL.MemoryHookProc)Delegate.Remove(os.AllocMemoryEvent, new OSAL.MemoryHookProc(MemoryAllocated));
                os.FreeMemoryEvent = (OSAL.MemoryHookProc)Delegate.Remove(os.FreeMemoryEvent, new OSAL.MemoryHookProc(MemoryFree));

                allocated.Clear();
            }
        }

        #endregion

        #region MemorySpy Hook

        /// <summary>
        /// MemorySpy инстанс, который отслеживает выделенную память
        /// </summary>
        static MemorySpy _memorySpy;

        /// <summary>
        /// Starts MemorySpy to check allocated memory
        /// </summary>
        public static void StartSpy()
        {
            // A second StartSpy keeps the existing spy and attaches no second set of hooks.
            if (_memorySpy == null)
                _memorySpy = new MemorySpy();
        }

        /// <summary>
        /// stop MemorySpy
        /// </summary>
        public static void StopSpy()
        {
            if (_memorySpy == null)
                return;

            // The hooks are detached before the field is cleared, so a later StartSpy begins with
            // an empty record set.
            _memorySpy.Dispose();
            _memorySpy = null;
        }

        /// <summary>
        /// called MemorySpy can be used
        /// </summary>
        public static string PrintSpyDump()
        {
            // Requires StartSpy to have run, with no StopSpy since.
            if (_memorySpy == null)
                throw new InvalidOperationException("SpyDictionary called, but instance was not created");

            var sb = new StringBuilder();
            foreach (var key in _memorySpy.Keys)
            {
                var val = _memorySpy[key];

                // Released records are skipped, so the dump lists only entries still live.
                if (val.IsReleased)
                    continue;

                // The position column prints the record's Id, and the address column prints the
                // dictionary key.
                sb.AppendFormat("adress={0} position={1} size={2}{3}"
                    , key
                    , val.Id
                    , val.Size
                    , Environment.NewLine);
            }

            return sb.ToString();
        }
        #endregion

        #region Reinitialize Memory

        public static void ReinitializeMemory(bool randomize)
        {
            // The OSAL reset comes first; a running spy is told afterwards through OnReset.
            OSAL.Instance.ReinitializeMemory(randomize);
            if (_memorySpy != null) _memorySpy.OnReset();
        }
        /// <summary>
        /// allocated memory output
        /// </summary>
        public static string PrintAllocatedDump()
        {
            int size = 0;
            var dump = OSAL.Instance.MemoryDump;
            StringBuilder sb = new StringBuilder();
            // Each entry adds a header, its bytes dumped 16 per line and a line break; size sums
            // Data.Length over all entries.
            for (int i = 0; i < dump.Length; i++)
            {
                sb.AppendFormat("{0}. Size: {1} Address: {2}\r\n", i, dump[i].Data.Length, dump[i].Address);
                sb.Append(ByteArrayToDump(dump[i].Data, 16));
                sb.Append(Environment.NewLine);
                size += dump[i].Data.Length;
            }
            // The text ends with CR LF and then Environment.NewLine, so it finishes with a blank
            // line.
            sb.AppendFormat("Общий размер занятой памяти в Q26Osal: {0}\r\n{1}", size, Environment.NewLine);
            return sb.ToString();
        }
        /// <param name="data"></param>
        /// <param name="lineSize">16 - 16 bytes in line</param>
        public static string ByteArrayToDump(byte[] data, int lineSize = 16)
        {
            // Both checks throw before any output is built. Empty data yields an empty string,
            // since lineCount is zero.
            if (data == null)
                throw new ArgumentNullException("Data");

            if (lineSize <= 0)
                throw new ArgumentOutOfRangeException("lineSize");

            // Code page 1251 decodes printable bytes one at a time for the text column.
            Encoding enc = Encoding.GetEncoding(1251);

            StringBuilder sb = new StringBuilder();

            // This is ceiling division: 20 bytes at 16 per line give 20 / 16 = 1, plus 1 for the
            // remainder of 4, so 2 lines.
            int lineCount = data.Length / lineSize;
            if (data.Length % lineSize > 0)
                lineCount++;

            for (int i = 0; i < lineCount; i++)
            {
                int startAddr = i * lineSize;
                int lineEnd = startAddr + lineSize;
                int endAddress = Math.Min(data.Length, lineEnd);

                //пишем hex
                for (int byteAddress = startAddr; byteAddress < endAddress; byteAddress++)
                {
                    // Lowercase hex is zero-filled to three characters, so 0x0A becomes "00a" and
                    // 0xFF "0ff"; each byte takes three characters with no separator.
                    string inStr = string.Format("{0:x}", data[byteAddress]);
                    while (inStr.Length < 3) inStr = "0" + inStr;
                    sb.Append(inStr);
                }

                //дополним выравнивание
                for (int i2 = 0; i2 < lineEnd - data.Length; i2++)
                    sb.Append("   ");

                //ascii
                for (int address = startAddr; address < endAddress; address++)
                {
                    // The padding loop above adds three spaces per missing byte on the last line
                    // only. For 20 bytes, lineEnd 32 minus 20 gives 12 blanks; on full lines the
                    // difference is zero or negative. Bytes below 33 or above 126, space included,
                    // print as a dot.
                    sb.Append((data[address] < 33 || data[address] > 126) ?
                               "." : enc.GetString(data, address, 1));
                }

                // Breaks go only between lines, so the result has no trailing newline and callers
                // add their own.
                if (endAddress != data.Length)
                    sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
        #endregion

        #region Name
        /// <summary>
        /// Имя аллокатора
        /// </summary>
        private string _desc;
        /// <summary>
        /// Имя аллокатора
        /// </summary>
        public string Description
        {
            get { return _desc; }
        }
        private void SetDescription(string title)
        {
            this._desc = title;
        }
        #endregion

        #region Total
        /// <summary>
        /// Общий размер памяти
        /// </summary>
        private ulong _totalSize;
        /// <summary>
        /// Общий размер памяти
        /// </summary>
        public ulong TotalSize
        {
            get { return _totalSize; }
        }
        private void SetTotalSize(ulong size)
        {
            this._totalSize = size;
        }
        #endregion

        #region Allocated
        /// <summary>
        /// Выделенный объем памяти
        /// </summary>
        private ulong _alloc;
        /// <summary>
        /// Выделенный объем памяти
        /// </summary>
        public ulong Allocated
        {
            get { return _alloc; }
        }
        private void SetAllocated(ulong size)
        {
            this._alloc = size;
        }
        #endregion

        #region Free
        /// <summary>
        /// Объем свободной памяти
        /// </summary>
        private ulong _free;
        /// <summary>
        /// Объем свободной памяти
        /// </summary>
        public ulong Free
        {
            get { return _free; }
        }
        private void SetFree(ulong size)
        {
            this._free = size;
        }
        #endregion

        /// <summary>
        /// Takes one snapshot of OSAL.Instance.MemoryState, and the properties never refresh, so
        /// current figures need a new instance. Allocated is Size minus Free, so 1000 total and 300
        /// free give 700.
        /// </summary>
        public NativeMemoryInfo()
        {
            OSAL.MemoryStateInfo state = OSAL.Instance.MemoryState;
            SetAllocated(state.Size - state.Free);
            SetDescription(state.Description);
            SetTotalSize(state.Size);
            SetFree(state.Free);
        }

        /// <summary>
        /// C# runs a static constructor before the first instance or static member access. This
        /// makes DeviceInitializer's native setup run before any member here reaches OSAL.Instance.
        /// </summary>
        static NativeMemoryInfo()
        {
            DeviceInitializer.Load();
        }
    }
}
