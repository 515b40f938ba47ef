namespace DeviceWork.DeviceStructure
{
    /// <summary>
    /// Биты маски поддерживаемых данных параметра: бит N - тип архива N
    /// (0 текущие, 1 часовой, 2 суточный, 3 месячный, 4 получасовой, 5 произвольный).
    /// </summary>
    public static class MaskSupportData
    {
        public const int CurrentValue = 1 << 0;
        public const int HourArhiv = 1 << 1;
        public const int DayArhiv = 1 << 2;
        public const int MounthArhiv = 1 << 3;
        public const int HalfHourhArhiv = 1 << 4;
        public const int VariableArhiv = 1 << 5;
    }
}
