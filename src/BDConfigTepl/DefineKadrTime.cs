namespace BDConfigTepl
{
    public static class DefineKadrTime
    {
        public static class TimeKadrParFill
        {
            /// <summary>
            /// Параметр прибора "текущее время" ("Tepl"."DeviceTypeParametr"."Name"): его значение
            /// не архивируется, а пишется как расхождение часов прибора
            /// </summary>
            public const string ARCH_PARAMETR_EventRegistratorTimeCurrent = "EventRegistratorTimeCurrent";
        }
    }
}
