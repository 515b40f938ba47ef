/*
 * Serializable GSM connection settings: RS232Info port parameters plus a phone number, reply and
 * after-reply timeouts, a repeat limit and data bits. Only Tel_Number is browsable, with name,
 * description and category taken from GSMInfo resources by key; the other four are marked
 * non-browsable. Constructors chain from port parameters to number to timings, and the copy
 * constructor and CopyTo carry every value across.
 */
using System;
using System.ComponentModel;
using LocalizedTepl;

namespace SerialTepl
{
    [Serializable]
    public class GSMInfo : RS232Info
    {

        [LocalizedDisplayName("TelNumbeName", typeof(GSMInfo))]
        [LocalizedDescription("TelNumbeDescript", typeof(GSMInfo))]
        [LocalizedCategory("TypeConnectCategory", typeof(GSMInfo))]
        public string Tel_Number
        {
            get
            {
                return _tel;
            }
            set
            {
                _tel = value;
            }
        }

        [Browsable(false)]
        public int TimeOutAnswer
        {
            get
            {
                return _TimeOutAnswer;
            }
            set
            {
                _TimeOutAnswer = value;
            }
        }

        [Browsable(false)]
        public int TimeOutAfter
        {
            get
            {
                return _TimeOutAfter;
            }
            set
            {
                _TimeOutAfter = value;
            }
        }

        [Browsable(false)]
        public int MaxRepeat
        {
            get
            {
                return _MaxRepeat;
            }
            set
            {
                _MaxRepeat = value;
            }
        }

        [Browsable(false)]
        public int DataBit
        {
            get
            {
                return _DataBit;
            }
            set
            {
                _DataBit = value;
            }
        }


        #region constructor GSMInfo
        /// <summary>
        /// Leaves the number null and the fields at their defaults: zero timeouts and repeats, 8
        /// data bits.
        /// </summary>
        public GSMInfo()
        {

        }

        /// <summary>
        /// Sets only the port parameters and number, so timeouts, repeats and data bits keep their
        /// field defaults.
        /// </summary>
        public GSMInfo(int portnumbe, int speed, string stopbit, bool parity, string tel_number) : base(portnumbe, speed, stopbit, parity)
        {
            _tel = tel_number;
        }

        public GSMInfo(int portnumbe, int speed, string stopbit, bool parity, string tel_number, int timeoutanswer, int timeoutafter, int maxrepeat, int databit) :
            this(portnumbe, speed, stopbit, parity, tel_number)
        {
            _TimeOutAnswer = timeoutanswer;
            _TimeOutAfter = timeoutafter;
            _MaxRepeat = maxrepeat;
            _DataBit = databit;
        }

        /// <summary>
        /// Reads each value through its public getter and passes it to the full constructor.
        /// </summary>
        public GSMInfo(GSMInfo g) :
            this(g.PortName, g.Speed, g.StopBit, g.Parity, g.Tel_Number, g.TimeOutAnswer, g.TimeOutAfter, g.MaxRepeat, g.DataBit)
        {
        }
        #endregion

        /// <summary>
        /// Копирует параметры порта, номер и тайминги.
        /// </summary>
        public void CopyTo(GSMInfo dest)
        {
            // Port parameters are copied by the base CopyTo first; the GSM fields are then set
            // through their properties.
            base.CopyTo(dest);
            dest.Tel_Number = Tel_Number;
            dest.TimeOutAnswer = TimeOutAnswer;
            dest.TimeOutAfter = TimeOutAfter;
            dest.MaxRepeat = MaxRepeat;
            dest.DataBit = DataBit;
        }

        private string _tel;
        private int _TimeOutAnswer = 0;
        private int _TimeOutAfter = 0;
        private int _MaxRepeat = 0;
        /// <summary>
        /// Eight data bits unless a constructor or setter changes it.
        /// </summary>
        private int _DataBit = 8;
    }
}
