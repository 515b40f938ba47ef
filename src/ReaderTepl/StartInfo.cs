/*
 * Node configuration holding a BDInfo created once in the constructor and exposed read-only, plus
 * an AutoStart flag that starts out false.
 */
using BDConfigTepl;

namespace ReaderTepl
{
	public class StartInfo : NodeConfig
	{		
		private readonly BDInfo bd;
		private bool autostart;

		public StartInfo()
		{
			bd = new BDInfo(); 
		}
		public BDInfo bdInfo
		{
			get { return bd; }
		}

        /// <summary>
        /// Установить автозагрузку
        /// </summary>
		public bool AutoStart 
		{
			get { return autostart; }
            set { autostart = value; }
		}
	}
}
