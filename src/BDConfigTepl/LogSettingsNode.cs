namespace BDConfigTepl
{
    /// <summary>
    /// Настройки журнала качества чтений по видам опроса - из свойств базы ("Tepl"."BDProperties"):
    /// PeriodicalLog, HalfHourlyLog, HourlyLog, DailyLog, MonthlyLog, CustomLog (true/false), DepthLog (дней)
    /// </summary>
    public class LogSettingsNode : NodeConfig
    {
        public LogSettingsNode(ConnectBDConfig connect)
        {
            var props = connect.GetBDProperties();
            bool.TryParse(props["PeriodicalLog"], out var b); PeriodicalLog = b;
            bool.TryParse(props["HalfHourlyLog"], out b); HalfHourlyLog = b;
            bool.TryParse(props["HourlyLog"], out b); HourlyLog = b;
            bool.TryParse(props["DailyLog"], out b); DailyLog = b;
            bool.TryParse(props["MonthlyLog"], out b); MonthlyLog = b;
            bool.TryParse(props["CustomLog"], out b); CustomLog = b;
            if (uint.TryParse(props["DepthLog"], out var depth))
                DepthLog = depth;
        }

        public bool PeriodicalLog { get; set; }
        public bool HalfHourlyLog { get; set; }
        public bool HourlyLog { get; set; }
        public bool DailyLog { get; set; }
        public bool MonthlyLog { get; set; }
        public bool CustomLog { get; set; }

        /// <summary>
        /// Глубина журнала в днях
        /// </summary>
        public uint DepthLog { get; set; } = 30;
    }
}
