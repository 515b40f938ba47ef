namespace SerialTepl
{
    /// <summary>
    /// Коды неудачного подключения GSM (SerialGSM.ResultTryConnect). Опрос пишет их как качество
    /// значений, поэтому они взяты из блока 224-228 кодов ошибок подключения (см. ConnectRead.
    /// TryConnectConfigQualities: GSM даёт 224); для 227 (сеть GSM недоступна) опрос сохраняет
    /// приоритет задач.
    /// </summary>
    public enum Code : short
    {
        SomethingWentWrong = 224,
        ModemIsBad2 = 225,
        NumberIsDisactive = 226,
        NophoneoverGSMIsNoAnswer = 227,
        InfoConnectIsBad = 228
    }
}
